/*
 * Sends an HTTP POST to a local handler and prints the Person object the server returns, using
 * only asynchronous callbacks. Request creates the HttpWebRequest and starts
 * BeginGetRequestStream. EndGetRequestStream writes the body and starts BeginGetResponse.
 * EndGetResponse deserializes the reply with a BinaryFormatter limited by PersonBinder. The
 * request object moves between steps as the AsyncState, so each callback casts it back and calls
 * the matching End method, and thread-pool counts are printed at each stage.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using _05_3WebRequestModel;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace _05_2WebRequestClient
{
    class Program
    {
        static void Main(string[] args)
        {
            //增加线程池的最大线程数
            ThreadPool.SetMaxThreads(1000, 1000);
            // Request returns as soon as the first asynchronous call is started; ReadKey keeps the
            // process alive so the callbacks on pool threads can finish.
            Request();
            Console.ReadKey();
        }
        /// <summary>WebRequest的方法请求
        /// 
        /// </summary>
        static void Request()
        {
            ThreadPoolMessage("Main Thread");

            //创建一个WebRequest对象
            //采用Http协议 请求路由 http://localhost:12131/Handler.ashx?ID=1
            HttpWebRequest request = WebRequest.Create(@"http://localhost:12131/Handler.ashx") as HttpWebRequest;

            //请求方法为POST
            request.Method = "post";

            //获取异步获取请求流 
            request.BeginGetRequestStream(new AsyncCallback(EndGetRequestStream), request);
        }
        private static void EndGetRequestStream(IAsyncResult result)
        {
            ThreadPoolMessage("RequestStream Compeleted!");
            HttpWebRequest request = (HttpWebRequest)result.AsyncState;

            //发送指令
            Stream stream = request.EndGetRequestStream(result);
            //这里信息比较简单可以能这样发送  id=1
            byte[] buffer = Encoding.Unicode.GetBytes("Id:1");
            // The body "Id:1" is encoded as UTF-16 little-endian at two bytes per character, so
            // eight bytes are written.
            stream.Write(buffer, 0, buffer.Length);
            // Closing the request stream ends the body before the response is requested.
            stream.Close();
            request.BeginGetResponse(new AsyncCallback(EndGetResponse), request);
        }
        private static void EndGetResponse(IAsyncResult result)
        {
            ThreadPoolMessage("EndGetResponse Compeleted!");
            HttpWebRequest request = (HttpWebRequest)result.AsyncState;
            //接受信息
            WebResponse response = request.EndGetResponse(result);
            //返回的信息是person对象
            Stream stream = response.GetResponseStream();
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Binder = new PersonBinder();
            // Deserialize asks the binder about each type name in the stream; a rejected type
            // throws SerializationException, which nothing here catches.
            Person person = (Person)formatter.Deserialize(stream);
            Console.WriteLine(string.Format("Person Id:{0},Name:{1},Age:{2}", person.Id, person.Name, person.Age));
            response.Close();
        }
        /// <summary>线程池线程工作状态 
        /// 
        /// </summary>
        static void ThreadPoolMessage(string data)
        {
            int workerThreads, completionPortThreads;
            // Reports how many worker and I/O completion threads are still free, that is, the
            // maximum set in Main minus those in use.
            ThreadPool.GetAvailableThreads(out workerThreads, out completionPortThreads);
            var message = string.Format("{0}\n CurrentThreadId is{1}\nWorkerThreadsCount is {2} CompletionPortThreadsCount is {3}", data, Thread.CurrentThread.ManagedThreadId, workerThreads, completionPortThreads);
            Console.WriteLine(message);
        }

        /// <summary>只允许反序列化Person所在程序集的类型及基础类型
        /// 
        /// </summary>
        private sealed class PersonBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                var modelAssembly = typeof(Person).Assembly;
                // Types from Person's own assembly are matched by simple assembly name only, so
                // the version and public key token in assemblyName are ignored.
                if (string.Equals(new System.Reflection.AssemblyName(assemblyName).Name, modelAssembly.GetName().Name, StringComparison.Ordinal))
                {
                    Type modelType = modelAssembly.GetType(typeName, false);
                    if (modelType != null)
                    {
                        return modelType;
                    }
                }
                // From the core library only primitives, string, decimal, DateTime, TimeSpan and
                // Guid are allowed, so System.Int32 passes while System.Collections.ArrayList
                // reaches the throw.
                if (string.Equals(new System.Reflection.AssemblyName(assemblyName).Name, typeof(object).Assembly.GetName().Name, StringComparison.Ordinal))
                {
                    Type systemType = typeof(object).Assembly.GetType(typeName, false);
                    if (systemType != null && (systemType.IsPrimitive || systemType == typeof(string) || systemType == typeof(decimal)
                        || systemType == typeof(DateTime) || systemType == typeof(TimeSpan) || systemType == typeof(Guid)))
                    {
                        return systemType;
                    }
                }
                throw new SerializationException("Unexpected type: " + typeName);
            }
        }
    }
}
