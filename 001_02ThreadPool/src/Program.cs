/*
 * Runs an asynchronous delegate call and a queued thread-pool work item while the main thread
 * keeps printing, so the output interleaves. Each path prints its managed thread id through
 * ThreadMessage. Completed runs after SayHello and collects its return value.
 */
using System;
using System.Threading;
using System.Runtime.Remoting.Messaging;
namespace _02ThreadPool
{
    class Program
    {
        private delegate string MyAsyncDelegate(string name);
        private delegate void MyDelegate();
        static void Main(string[] args)
        {
            #region 异步操作
            //1.异步操作
            //异步编程:调用者线程不需要等待异步交给被调用者线程执行，调用者线程可以出发异步操作之后，继续向下执行。
            //被调用者线程通知调用者线程异步操作执行完毕。
            //操作:通过委托的异步调用；
            ThreadMessage("Main thread");
            MyAsyncDelegate my = new MyAsyncDelegate(SayHello);
            // BeginInvoke returns at once and runs SayHello on a pool thread; Completed is called
            // when it finishes, so no state object is needed.
            my.BeginInvoke("Alex", new AsyncCallback(Completed), null);
            ThreadPool.QueueUserWorkItem(new WaitCallback(AsyncCallBack), "ThreadPool work item");

            for (int i = 0; i < 6; i++)
            {
                Console.WriteLine("Main thread do work!");
            }
            #endregion
            Console.WriteLine();
            // Pool threads are background threads, so waiting for a key keeps the process alive
            // until the async output appears.
            Console.ReadKey();
        }
        

        private static void AsyncCallBack(Object state )
        {
            Thread.Sleep(300);
            ThreadMessage("AsynCallBack");
            // The "as" cast yields null for non-string state, and concatenation then prints
            // nothing after the label.
            string dataStr = state as string;
            Console.WriteLine("Asyn Thread is working!\n"+"ExtensionData:"+dataStr);
        }

        private static void ThreadMessage(string data)
        {
            //获取运行this线程的线程Id
            string message = string.Format("{0} threadId is:{1}",data,Thread.CurrentThread.ManagedThreadId);
            Console.WriteLine(message);
        }

        static void DelegateTest()
        {
        }

        private static string SayHello(string name)
        {
            ThreadMessage("Async Thread");
            Console.WriteLine("Async Thread begin work...");
            Thread.Sleep(2000);
            Console.WriteLine("Async Thread end work...");
            return ("Hello" + name);
        }

        private static void Completed(IAsyncResult result)
        {
            ThreadMessage("Async thread");
            // The runtime passes an AsyncResult, whose AsyncDelegate is the delegate that was
            // begun; EndInvoke then returns SayHello's result, "HelloAlex" for "Alex".
            AsyncResult result1 = result as AsyncResult;
            MyAsyncDelegate my2 = result1.AsyncDelegate as MyAsyncDelegate;
            string a = my2.EndInvoke(result1);
            Console.WriteLine(a);
        }
    }
}
