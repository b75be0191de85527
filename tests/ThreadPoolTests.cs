/*
 * Runs the thread-pool program's Main in-process and waits until the captured console shows both
 * the callback's and the work item's output.
 */
using Xunit;

namespace Tests
{
    public class ThreadPoolTests
    {
        [Fact]
        public void MainEndsWithTheCallbackAndTheWorkItem()
        {
            Output.RunMain("_02ThreadPool.Program, 001_02ThreadPool");

            Assert.True(Output.WaitFor(() => Output.Text.Contains("HelloAlex")), Output.Text);
            Assert.Contains("Asyn Thread is working!\nExtensionData:ThreadPool work item", Output.Text);
        }
    }
}
