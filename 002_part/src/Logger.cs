using System;
using System.Collections.Generic;
using System.Threading;

using UnityEngine;

public static class Logger {
  private const string Tag = "racingnext";
  private const string Class = "com.zenvalia.racingnext.NativeLog";
  private static AndroidJavaClass JavaClass;

  private static readonly string Divider = new string('-', 78);
  /// <summary>
  /// A binary semaphore serialises Log, so bordered blocks written from different threads don't
  /// interleave.
  /// </summary>
  private static Semaphore Lock = new Semaphore(1, 1);

  public static void Log(Severity severity, UnityEngine.Object context, List<string> lines) {
    Lock.WaitOne();
    try {
      string method = severity.ToString();
      LogLine(method, "," + Divider);
      foreach (string line in lines) {
        LogLine(method, "| " + line);
      }

      // The call stack is written inside the border, with the same "| " prefix as the message
      // lines.
      Callstack.Dump(line => { LogLine(method, "| " + line); }, 3, CallstackFormat.Unity);

      LogLine(method, "`" + Divider);
    } finally {
      Lock.Release();
    }
  }

  public static void Raw(string format, params object[] args) {
    LogLine("Info", format.Args(args));
  }

  private static void LogLine(string method, string line) {
    // AndroidJavaClass is not thread safe; throws an exception when accessed from incorrect thread
    // Unsure which threads are unsafe, but seems safest to only log from main thread
    if (Debug.RunningOnMainThread()) {
      AndroidJNIHelper.debug = false;
      // Created lazily and only on the main thread, since the branch above is the only place it is
      // touched.
      if (JavaClass == null) {
        JavaClass = new AndroidJavaClass(Class);
      }

      // Pass as literals to avoid crash
      JavaClass.CallStatic(method, Tag, line);
    } else {
      // Off the main thread, lines go to Unity's log prefixed with the severity's first letter,
      // e.g. "W/" for Warning.
      UnityEngine.Debug.Log($"{method[0]}/{Tag}: {line}");
    }
  }
}
