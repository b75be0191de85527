/*
 * Checks the web-request client end to end against a live handler, and checks its deserialization
 * binder on its own. xUnit creates the WebServer fixture once for WebRequestTests and disposes it
 * afterwards. The fixture starts the host through a shell script and does not return until a POST
 * of "Id:1" succeeds. The client's Main then runs in-process and must print the person.
 * PersonBinderTests round-trips objects through BinaryFormatter with the client's nested
 * PersonBinder as the binder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using _05_3WebRequestModel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts Handler.ashx's host as the README does, and stops it after the tests.
    /// </summary>
    public sealed class WebServer : IDisposable
    {
        readonly Process host = Process.Start(new ProcessStartInfo("bash", "../../../../005_06WebRequestServer/start.sh")
        {
            UseShellExecute = false,
            WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
        });

        public WebServer()
        {
            // Ready once the handler has answered a request.
            for (int i = 0; i < 120; i++)
            {
                try
                {
                    new WebClient().UploadData("http://localhost:12131/Handler.ashx", Encoding.Unicode.GetBytes("Id:1"));
                    return;
                }
                catch (WebException)
                {
                    Thread.Sleep(500);
                }
            }
        }

        public void Dispose()
        {
            // Sends the default termination signal to the bash process by its id, then waits for
            // that process to end.
            Process.Start(new ProcessStartInfo("kill", host.Id.ToString()) { UseShellExecute = false }).WaitForExit();
            host.WaitForExit();
        }
    }

    public class WebRequestTests : IClassFixture<WebServer>
    {
        [Fact]
        public void ClientPrintsThePersonTheHandlerReturns()
        {
            Output.RunMain("_05_2WebRequestClient.Program, 003_052WebRequestClient");

            Assert.True(Output.WaitFor(() => Output.Text.Contains("Person Id:1,Name:Tom,Age:25")), Output.Text);
        }
    }

    public class PersonBinderTests
    {
        static object Deserialize(object graph)
        {
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, graph);
            stream.Position = 0;
            Type binder = Type.GetType("_05_2WebRequestClient.Program+PersonBinder, 003_052WebRequestClient", true);
            // Passing true lets Activator call the binder's non-public parameterless constructor.
            return new BinaryFormatter { Binder = (SerializationBinder)Activator.CreateInstance(binder, true) }.Deserialize(stream);
        }

        [Fact]
        public void RefusesOtherTypesAndLetsAPersonPass()
        {
            // Any type other than Person must be refused with a SerializationException, while a
            // Person comes back with its fields.
            Assert.Throws<SerializationException>(() => Deserialize(new List<int>()));
            Assert.Equal("Ann", ((Person)Deserialize(new Person { Id = 2, Name = "Ann", Age = 30 })).Name);
        }
    }
}
