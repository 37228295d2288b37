using GameSparks.Core;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Wrapper around GSTypedRequest and a callback to invoke when a
/// response comes back.
/// 
/// Supports requests with and without an overlay.
/// </summary>
public class PendingServerRequest<TRequest, TResponse> where TRequest : GSTypedRequest<TRequest, TResponse> where TResponse : GSTypedResponse
{
    private GSTypedRequest<TRequest, TResponse> Request;
    private Topic Topic;
    private string Description;
    private bool AllowEmptyResponse;
    private Action<TResponse> Callback;

    private UIScreen Screen = null;
    private Coroutine MessageCoroutine = null;
    private bool ReceivedResponse = false;

    /// <summary>
    /// Creates a new server request.
    /// </summary>
    public PendingServerRequest(
            GSTypedRequest<TRequest, TResponse> request,
            Topic topic,
            string description,
            bool allowEmptyResponse,
            Action<TResponse> callback)
    {
        Request = request;
        Topic = topic;
        Description = description;
        AllowEmptyResponse = allowEmptyResponse;
        Callback = callback;
    }

    /// <summary>
    /// True if waiting to receive a response.  Will be false if not sent or if already received a response.
    /// </summary>
    public bool Busy { get; private set; }

    /// <summary>
    /// Sends request to server without showing any UI overlay.  Response will be handled async.
    /// </summary>
    public void Start()
    {
        // Busy is set before sending and stays true until the response handler finishes.
        Busy = true;
        Request.Send(response =>
                {
                    //Log responses
                    ReceivedResponse = true;
                    NetworkLogger.LogGS(Request, response, Topic, AllowEmptyResponse, Description);
                    //In case of soft errors, call the callback
                    if (Callback != null)
                    {
                        // Callback exceptions are recorded rather than thrown, so Busy is still
                        // cleared afterwards.
                        try
                        {
                            Callback(response);
                        }
                        catch (Exception e)
                        {
                            Topic.RecordException(e, "in callback for [{0}]", Description);
                        }
                    }

                    Busy = false;
                });
    }

    /// <summary>
    /// Sends request to server and locks out UI with waiting message.  Response will be handled async.
    /// </summary>
    public void StartWithOverlay()
    {
        Busy = true;
        // The timer is started before Send. A response that arrives immediately then still finds
        // MessageCoroutine set and stops it.
        MessageCoroutine = CoroutineHelper.StartCoroutine(DelayBeforeShowingMessage());
        Request.Send(response =>
                {
                    //Log responses
                    ReceivedResponse = true;
                    NetworkLogger.LogGS(Request, response, Topic, AllowEmptyResponse, Description);

                    // The timer is stopped so the overlay cannot appear after the response has
                    // been handled.
                    if (MessageCoroutine != null)
                    {
                        CoroutineHelper.StopCoroutine(MessageCoroutine);
                        MessageCoroutine = null;
                    }

                    //Remove overlay if it was shown already
                    if (Screen != null)
                    {
                        ScreenManager.RemoveScreen(Screen);
                        Screen = null;
                    }

                    //In case of hard errors, show dialog
                    if (response.HasErrors)
                    {
                        // Hard errors show a dialog here, but the callback below still runs with
                        // the error response.
                        if (response.IsTimeout())
                        {
                            GenericDialogBoxes.ShowGenericServerTimeout(null);
                        }
                        else
                        {
                            GenericDialogBoxes.ShowGenericServerError(null);
                        }
                    }

                    //In case of soft errors, call the callback
                    if (Callback != null)
                    {
                        // Callback exceptions are caught and recorded. Without this, Busy would
                        // stay true forever.
                        try
                        {
                            Callback(response);
                        }
                        catch (Exception e)
                        {
                            Topic.RecordException(e, "in callback for [{0}]", Description);
                        }
                    }

                    // Busy is cleared only after the callback has run, so it is still true while
                    // the callback executes.
                    Busy = false;
                });
    }

    /// <summary>
    /// Coroutine that shows the waiting overlay only if no response has arrived after delay seconds
    /// (1 by default). A quick response means no overlay is ever shown.
    /// </summary>
    private IEnumerator<YieldInstruction> DelayBeforeShowingMessage(float delay = 1f)
    {
        yield return new WaitForSeconds(delay);
        // The response may have come in during the wait. In that case the method exits without
        // showing the screen.
        if (ReceivedResponse)
        {
            yield break;
        }

        Debug.LogWarning("Waiting for more than {0}s to communicate with the server, displaying \"Waiting for Server\" message", delay);

        Screen = ScreenManager.NewScreen<WaitingForServerScreen>();
    }

}
