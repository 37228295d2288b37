using UnityEngine;
using Xunit;

public class CarTests
{
    [Fact]
    public void BackgroundCleanupCallsBackOnceItHasFinished()
    {
        EngineLoop.Reset();
        long started = -1, finished = -1;
        bool calledBack = false;
        MemoryCleanupManager.Notify onStarted = (caller, bytes) => started = bytes;
        MemoryCleanupManager.Notify onFinished = (caller, bytes) => finished = bytes;
        MemoryCleanupManager.Started += onStarted;
        MemoryCleanupManager.Finished += onFinished;

        MemoryCleanupManager.StartBackgroundCleanup("CarTests", () => calledBack = !MemoryCleanupManager.Busy);
        for (int frame = 0; frame < 30 && !calledBack; frame++)
            EngineLoop.Frame(1f / 30f);

        MemoryCleanupManager.Started -= onStarted;
        MemoryCleanupManager.Finished -= onFinished;
        Assert.True(calledBack);
        Assert.True(started > 0 && finished > 0);
    }
}
