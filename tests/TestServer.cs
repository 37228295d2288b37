using System;
using System.Collections;
using GameSparks.Core;
using UnityEngine;

// What the tests that go through the server plumbing share: running a coroutine on the engine's loop, and a server answer.
static class TestServer
{
    // Runs a coroutine on the engine's loop (answers come on a later frame); true if it ended within the frames.
    public static bool Run(IEnumerator routine, int frames = 100)
    {
        bool finished = false;
        CoroutineHelper.StartCoroutine(Then(routine, () => finished = true));
        for (int i = 0; i < frames && !finished; i++)
            EngineLoop.Frame(1f / 30f);
        return finished;
    }

    static IEnumerator Then(IEnumerator routine, Action done)
    {
        yield return CoroutineHelper.StartCoroutine(routine);
        done();
    }

    // Answers the requests with this event key with the given script data.
    public static void Answer(string eventKey, string scriptDataJson)
    {
        GS.TestResponder = request => request.GetString("eventKey") == eventKey
            ? new GSRequestData("{\"@class\":\".LogEventResponse\",\"scriptData\":" + scriptDataJson + "}")
            : null;
    }
}
