/*
 * Queues three calls on MethodsDispatcher and checks that all three run in order on one thread
 * named "Dispatcher". Initialize must come before ExecuteMethod and Terminate after the calls have
 * finished.
 */
using Ixdalin.CalnoTor.Utilities;

namespace Program.Tests.CalnoTorUtilities;

public class MethodsDispatcherTests
{
    [Fact]
    public void RunsQueuedCallsInOrderOnItsOwnThread()
    {
        List<string> calls = new List<string>();
        // Counts down once per call, so the test can wait until all three have run.
        CountdownEvent done = new CountdownEvent(3);
        MethodToInvoke record = args =>
        {
            // The lock guards the list in case the calls run on another thread.
            lock (calls)
            {
                calls.Add(Thread.CurrentThread.Name + ":" + args[0]);
            }
            done.Signal();
        };

        // null! satisfies the parameter type.
        MethodsDispatcher.Initialize(null!);
        MethodsDispatcher.ExecuteMethod(record, "first");
        MethodsDispatcher.ExecuteMethod(record, "second");
        MethodsDispatcher.ExecuteMethod(record, "third");

        // Terminate is called only after all three calls have signalled, so it cannot cut one off.
        Assert.True(done.Wait(5000));
        MethodsDispatcher.Terminate();
        Assert.Equal(new[] { "Dispatcher:first", "Dispatcher:second", "Dispatcher:third" }, calls);
    }
}
