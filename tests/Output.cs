using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

// Console output is process-wide, so the tests that read it run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs a program's Main as the program runs it and keeps what it prints.
    /// </summary>
    static class Output
    {
        static readonly StringWriter Written = new StringWriter();
        static readonly TextWriter Synchronized = TextWriter.Synchronized(Written);

        static Output()
        {
            Console.SetOut(Synchronized);
        }

        public static string Text
        {
            get { lock (Synchronized) return Written.ToString(); }
        }

        public static void RunMain(string typeName)
        {
            Type.GetType(typeName, true).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new string[0] });
        }

        /// <summary>Waits up to ten seconds for the condition; false when it never holds.</summary>
        public static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            return condition();
        }
    }
}
