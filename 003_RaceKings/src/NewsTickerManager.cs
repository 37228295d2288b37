/*
 * Loads the news ticker prefab, hooks its visibility to ScreenManager stack changes for this
 * object's lifetime, and forwards news lists to it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// News ticker manager.
/// </summary>
[PersistSubPath("News Ticker Manager")]
public class NewsTickerManager : PersistentSingleton<NewsTickerManager> {

    [HideInInspector]
    public NewsTicker NewsTicker;

    void Awake() {
        NewsTicker = LoadChildPrefab<NewsTicker>("NewsTicker/NewsTicker");

        ScreenManager.OnStackChanged += NewsTicker.SetNewsTickerState;
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        ScreenManager.OnStackChanged -= NewsTicker.SetNewsTickerState;
    }

    public void SetNews(List<string> news) {
        // A null list is only logged, so the ticker keeps showing its current items.
        if (news != null) {
            NewsTicker.SetNews(news);
        } else {
            Debug.LogError(Topic.UI, "ARG; can't set news because the news list was null!");
        }
    }
}
