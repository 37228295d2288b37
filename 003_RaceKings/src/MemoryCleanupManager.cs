using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using JetBrains.Annotations;
using UnityEngine;


// Performs a full GC collect plus Unity's Resource.UnloadUnusedAssets.
// As a coroutine the cleanup may be spread across frames.
public static class MemoryCleanupManager
{
  // Called as the cleanup process starts.
  public delegate void Notify(string caller, long memoryUsed);

  // Called at the start of the cleanup process.
  [PublicAPI]
  public static event Notify Started;

  // Called at the end of the cleanup process.
  [PublicAPI]
  public static event Notify Finished;

  // True while a cleanup process is running.
  public static bool Busy { get; private set; }

  [PublicAPI]
  public static void LogCurrent()
  {
  }

  // Starts the memory cleanup coroutine. After performing the cleanup the optional callback
  // action will be called.
  [PublicAPI]
  public static void StartBackgroundCleanup(string caller, Action callback = null)
  {
    // StartCoroutine runs Cleanup up to its first yield, so Busy is already true when
    // CheckFinished tests it.
    CoroutineHelper.StartCoroutine(Cleanup(caller));
    if (callback != null)
    {
      // If a cleanup was already running, this request's coroutine exits at once and the callback
      // fires when the running one finishes.
      CheckFinished(callback);
    }
  }

  // Starts and returns a coroutine that performs the memory cleanup process. Yield on the result
  // if you wish to wait for engine unload to complete before continuing.
  [PublicAPI]
  public static Coroutine WaitForCleanup(string caller)
  {
    return CoroutineHelper.StartCoroutine(Cleanup(caller));
  }

  // Coroutine that performs cleanup routine, calling Started/Finished callbacks as appropriate.
  private static IEnumerator<YieldInstruction> Cleanup(string caller)
  {
    // Coroutine because UnloadUnusedAssets is intended for main thread.
    if (Busy)
    {
      // A request made while busy does nothing, and its caller is never passed to Started or
      // Finished.
      yield break;
    }

    Busy = true;
    Stopwatch timer = Stopwatch.StartNew();
    long startMem = AppMemory.GetBytesUsed();
    if (Started != null)
    {
      Started(caller, startMem);
    }
    // Collecting first lets assets that are referenced only by garbage objects count as unused
    // when they are unloaded.
    GC.Collect();
    yield return Resources.UnloadUnusedAssets();
    long endMem = AppMemory.GetBytesUsed();
    long diff = endMem - startMem;
    if (Finished != null)
    {
      // Finished receives the end usage, not the difference from startMem.
      Finished(caller, endMem);
    }
    Busy = false;
  }

  // Wait until any busy flag becomes false and then invoke the callback. This must be run on the
  // main Unity thread because it calls (in a coroutine) one Unity API.
  private static void CheckFinished(Action callback)
  {
    if (Busy)
    {
      // Polls once per frame until Busy clears.
      DeferredAction.InvokeNextFrame(() => CheckFinished(callback));
      return;
    }
    callback();
  }
}
