using System.Collections;
using System.Collections.Generic;
using GameSparks.Core;

// What the tests that go through the server plumbing share: running a request's coroutine, and a server answer.
static class TestServer
{
    // Runs a coroutine to its end, nested coroutines included (requests answer at once here).
    public static void Run(IEnumerator routine)
    {
        var stack = new Stack<IEnumerator>();
        stack.Push(routine);
        while (stack.Count > 0)
        {
            IEnumerator top = stack.Peek();
            if (!top.MoveNext())
                stack.Pop();
            else if (top.Current is IEnumerator nested)
                stack.Push(nested);
        }
    }

    // Answers the requests with this event key with the given script data.
    public static void Answer(string eventKey, string scriptDataJson)
    {
        GS.TestResponder = request => request.GetString("eventKey") == eventKey
            ? new GSRequestData("{\"@class\":\".LogEventResponse\",\"scriptData\":" + scriptDataJson + "}")
            : null;
    }
}
