/*
 * Runs a socket server and its client exe against each other over TCP port 4554 and checks what
 * each side prints. The static constructor first points the client at a throwaway listener that
 * sends "Hi" and closes, keeping the client's output. It then runs the server's Main in-process,
 * and that server keeps the port for every later test. Tests connect raw sockets, exchange UTF-16
 * text and read the server's prints from the shared Output capture. Server lines are matched to a
 * client by the " from" end-point suffix the server appends. The listener must stop before Main
 * binds the same port.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    public class SocketTests
    {
        /// <summary>
        /// Filled once by the static constructor so the last test can check it without reopening
        /// the port.
        /// </summary>
        static readonly string ClientOutputAfterTheServerClosed;

        static SocketTests()
        {
            // The client meets a server that closes, before the server below takes the port for good.
            ClientOutputAfterTheServerClosed = RunClientAgainstAServerThatCloses();
            // Main returns at once without a terminal; its listening socket and callbacks stay.
            Output.RunMain("_04SocketThread.Program, 002_04SocketThread");
        }

        static Process StartClient()
        {
            var start = new ProcessStartInfo("mono", "004_05SocketThreadClient.exe")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            };
            return Process.Start(start);
        }

        /// <summary>
        /// The client's first line is read, then the client gets a second to print anything more
        /// before it is killed and the rest of its output is appended.
        /// </summary>
        static string RunClientAgainstAServerThatCloses()
        {
            var listener = new TcpListener(IPAddress.Any, 4554);
            listener.Start();
            using (Process client = StartClient())
            {
                using (Socket server = listener.AcceptSocket())
                {
                    server.Send(Encoding.Unicode.GetBytes("Hi"));
                }
                listener.Stop();
                string greeting = client.StandardOutput.ReadLine();
                Thread.Sleep(1000);
                client.Kill();
                return greeting + client.StandardOutput.ReadToEnd();
            }
        }

        /// <summary>
        /// With the five-second ReceiveTimeout, a Receive that gets no data throws instead of
        /// blocking the test run forever.
        /// </summary>
        static Socket Connect()
        {
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect("127.0.0.1", 4554);
            socket.ReceiveTimeout = 5000;
            return socket;
        }

        /// <summary>
        /// One Receive returns whatever has arrived, up to 1024 bytes, so it may hold part of a
        /// message or several messages; zero bytes after the peer closes decode to the empty
        /// string.
        /// </summary>
        static string Receive(Socket socket)
        {
            var bytes = new byte[1024];
            return Encoding.Unicode.GetString(bytes, 0, socket.Receive(bytes));
        }

        /// <summary>All the text the server printed as coming from this client, in order.</summary>
        static string Printed(Socket client)
        {
            string from = " from " + client.LocalEndPoint;
            return string.Concat(Output.Text.Split(new[] { Environment.NewLine }, StringSplitOptions.None)
                .Where(line => line.EndsWith(from)).Select(line => line.Substring(0, line.Length - from.Length)));
        }

        [Fact]
        public void ServerGreetsRepeatsAndPrintsWhatAClientSends()
        {
            using (Socket client = Connect())
            {
                Assert.StartsWith("Hi,I accept your request at ", Receive(client));
                Assert.StartsWith("I accept your orther request at ", Receive(client));
                client.Send(Encoding.Unicode.GetBytes("job"));

                Assert.True(Output.WaitFor(() => Printed(client) == "job"), Output.Text);
            }
        }

        [Fact]
        public void TwoClientsSendingAtOnceArePrintedWithTheirOwnEndPoints()
        {
            using (Socket alpha = Connect(), bravo = Connect())
            {
                // The sends alternate between sockets so the server handles both clients at once;
                // comparing the joined text shows each piece reached the right client's lines in
                // order, however TCP split it.
                string[] alphaSent = Enumerable.Range(0, 1000).Select(i => "alpha" + i + ";").ToArray();
                string[] bravoSent = Enumerable.Range(0, 1000).Select(i => "bravo" + i + ";").ToArray();
                for (int i = 0; i < alphaSent.Length; i++)
                {
                    alpha.Send(Encoding.Unicode.GetBytes(alphaSent[i]));
                    bravo.Send(Encoding.Unicode.GetBytes(bravoSent[i]));
                }

                Assert.True(Output.WaitFor(() => Printed(alpha) == string.Concat(alphaSent) && Printed(bravo) == string.Concat(bravoSent)));
            }
        }

        [Fact]
        public void ServerClosesTheSocketAndStopsTheTimerOfAClientThatClosed()
        {
            // Counting from a baseline keeps stop messages printed by earlier tests from
            // satisfying the wait.
            Func<int> stopped = () => Output.Text.Split('\n').Count(line => line.StartsWith("Client is not contect,timer is stop!"));
            int before = stopped();
            using (Socket client = Connect())
            {
                // Shutting down only the send side lets the server see end of stream while this
                // socket can still read the server's close.
                client.Shutdown(SocketShutdown.Send);

                // The server's close ends the stream after the greeting and at most one timer message.
                Assert.Contains(string.Empty, new[] { Receive(client), Receive(client), Receive(client) });
                Assert.True(Output.WaitFor(() => stopped() > before), Output.Text);
            }
        }

        [Fact]
        public async Task ClientSendsTypedLinesAndPrintsTheGreeting()
        {
            using (Process client = StartClient())
            {
                try
                {
                    Task<string> greeting = client.StandardOutput.ReadLineAsync();
                    client.StandardInput.WriteLine("typed line");
                    client.StandardInput.Flush();

                    Assert.True(Output.WaitFor(() => Output.Text.Contains("Message form Client: typed line from 127.0.0.1:")), Output.Text);
                    // WhenAny with a ten-second delay bounds the wait; Assert.Same fails if the
                    // delay finished first.
                    Assert.Same(greeting, await Task.WhenAny(greeting, Task.Delay(10000)));
                    Assert.StartsWith("Hi,I accept your request at ", await greeting);
                }
                finally
                {
                    // The client keeps reading standard input and never exits by itself, so it is
                    // killed even when an assertion fails.
                    client.Kill();
                }
            }
        }

        [Fact]
        public void ClientStopsReceivingOnceTheServerCloses()
        {
            Assert.Equal("Hi", ClientOutputAfterTheServerClosed);
        }
    }
}
