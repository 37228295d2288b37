using System.Collections;
using UnityEngine;

/// <summary>
/// Holds the last successful result of one kind of team query for a while, so screens can ask again without hitting the server,
/// and lets a second caller wait for a query that is already on its way instead of sending another.
/// </summary>
public class TeamRequestCache<TResult> where TResult : TeamManager.Result, new()
{
    // How long a query may keep other callers waiting before we stop trusting it to answer
    const float QueryTimeout = 30f;

    public TResult CachedResult { get; private set; }

    readonly float Timeout;
    float ResultTime;
    float QueryStartTime;
    bool Querying;
    bool Forced;

    public TeamRequestCache(float timeout)
    {
        Timeout = timeout;
        CachedResult = new TResult();
    }

    /// <summary>
    /// True when the cached result is still good to use; otherwise the caller is expected to query the server,
    /// and the cache counts that query as in progress until Success() or the query timeout.
    /// </summary>
    public bool UseCachedResult
    {
        get
        {
            float now = Time.realtimeSinceStartup;
            if (CachedResult.Success && !Forced && now - ResultTime < Timeout)
            {
                return true;
            }

            Querying = true;
            Forced = false;
            QueryStartTime = now;
            return false;
        }
    }

    /// <summary>
    /// Stores a successful answer: fill sets the query's data on the cached result
    /// </summary>
    public void Success(System.Action<TResult> fill)
    {
        CachedResult.Success = true;
        CachedResult.Error = TeamResultError.UnknownError;
        CachedResult.ErrorLoctag = null;
        fill(CachedResult);

        ResultTime = Time.realtimeSinceStartup;
        Querying = false;
    }

    /// <summary>
    /// Waits while another caller's query is on its way. Aggressive callers stop waiting as soon as a new request is forced,
    /// since the answer to the older query is of no use to them.
    /// </summary>
    public IEnumerator WaitWhileQuerying(bool aggressive = false)
    {
        while (Querying && !(aggressive && Forced) && Time.realtimeSinceStartup - QueryStartTime < QueryTimeout)
        {
            yield return null;
        }
    }

    /// <summary>
    /// The next caller will query the server, whatever is cached
    /// </summary>
    public void ForceNextRequest()
    {
        Forced = true;
    }
}
