/*
 * Runs the stored action on Dispose, if it is non-null.
 */
using System;

public class GenericGuard : IDisposable {

  private Action Action;
  public GenericGuard(Action action) { Action = action; }
  public void Dispose() { if (Action != null) Action(); }

}
