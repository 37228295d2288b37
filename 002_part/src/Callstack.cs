using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;

public enum CallstackFormat {
  Unity,
}

// Writes the current call stack one frame per line.
public static class Callstack {
  public static void Dump(Action<string> line, int skip, CallstackFormat format) {
    StackFrame[] frames = new StackTrace(skip + 1, true).GetFrames();
    if (frames == null)
      return;

    foreach (StackFrame frame in frames) {
      MethodBase method = frame.GetMethod();
      if (method == null)
        continue;

      // Unity's form: Type:Method(ParamType,ParamType) (at path:line)
      var text = new StringBuilder();
      text.Append(method.DeclaringType != null ? method.DeclaringType.FullName : "?");
      text.Append(':').Append(method.Name).Append('(');
      ParameterInfo[] parameters = method.GetParameters();
      for (int i = 0; i < parameters.Length; ++i) {
        if (i > 0)
          text.Append(',');
        text.Append(parameters[i].ParameterType.Name);
      }
      text.Append(')');

      string file = frame.GetFileName();
      if (file != null)
        text.Append(" (at ").Append(file.Replace('\\', '/')).Append(':').Append(frame.GetFileLineNumber()).Append(')');

      line(text.ToString());
    }
  }
}
