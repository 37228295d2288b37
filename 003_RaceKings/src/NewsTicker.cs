#region

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

#endregion

/// <summary>
/// Handles scrolling text, news style
/// </summary>
public class NewsTicker : MonoBehaviour {
    public const int Width = 1136;
    public const int Height = 41;
    [SerializeField] private float TickerSpeed = 60;

    /// <summary>
    /// Set this to the base width of the game.
    /// </summary>
    [SerializeField] private float MinTotalTextWidth = 1000;

    private const string NewsPrefix = " ";
    private const string NewsSuffix = " /";

    [SerializeField] private GameObject TickerItemPrefab;

    [SerializeField] private GameObject TickerItemGroup;

    private Canvas NewsTickerCanvas;

    private string[] PotentialNews = new string[0];

    private List<TickerItem> TickerItems;

    private float CurrentTextWidth;

    public void SetNews(List<string> news) {
        System.Array.Clear(PotentialNews, 0, PotentialNews.Length);
        PotentialNews = news.ToArray();

        for (int i = 0; i < TickerItems.Count; i++) {
            Destroy(TickerItems[i].gameObject);
        }
        TickerItems.Clear();
        // Width is reset so PopulateTicker lays the new items out again from x = 0.
        CurrentTextWidth = 0;
        PopulateTicker();
    }

    void Awake() {
        NewsTickerCanvas = GetComponent<Canvas>();
        TickerItems = new List<TickerItem>();
    }

    void Start() {
        SetNewsTickerState(ScreenManager.ScreenStack);
    }

    private void PopulateTicker() {
        // Return out of PopulateTicker() if no potential news has been set.
        if (PotentialNews == null || PotentialNews.Length == 0)
            return;

        int lastNewsIndex = -1;

        int safetyFuse = 0;
        const int maxIterations = 20;
        // as long as the total text width is not sufficiently beyond the right edge of the screen..
        while (CurrentTextWidth < MinTotalTextWidth && safetyFuse < maxIterations) {
            GameObject newTickerItem = Instantiate(TickerItemPrefab);
            TickerItem tI = newTickerItem.GetComponent<TickerItem>();

            // get a random index, which isn't the same as the last one
            int randomIndex = -1;
            // With a single entry the do-while could never pick an index other than the last one,
            // so index 0 is used directly.
            if (PotentialNews.Length > 1) {
                do {
                    randomIndex = Random.Range(0, PotentialNews.Length);
                } while (randomIndex == -1 || randomIndex == lastNewsIndex);
            } else {
                randomIndex = 0;
            }

            tI.TickerText.text = NewsPrefix + Language.Get(PotentialNews[randomIndex]).ToUpper() + NewsSuffix;

            newTickerItem.transform.SetParent(TickerItemGroup.transform, false);

            // place the new ticker item right after the current text width.
            Vector2 pos = tI.TickerText.rectTransform.anchoredPosition;
            pos.x = CurrentTextWidth;
            tI.TickerText.rectTransform.anchoredPosition = pos;

            TickerItems.Add(tI);
            lastNewsIndex = randomIndex;

            CurrentTextWidth += tI.TickerText.preferredWidth;
            safetyFuse++;
        }

        if (safetyFuse >= maxIterations) {
            Debug.LogError("INFINITE LOOP PROTECTION!");
        }
    }

    void Update() {
        // Runs every frame but only adds items once scrolling has pulled CurrentTextWidth below
        // MinTotalTextWidth, so new items appear at the right end.
        PopulateTicker();

        float movementDiff = TickerSpeed * Time.deltaTime;

        float lastMove = 0;

        for (int i = 0; i < TickerItems.Count; i++) {
            Vector2 pos = TickerItems[i].TickerText.rectTransform.anchoredPosition;

            Vector2 newPos = pos;
            newPos.x -= movementDiff;

            TickerItems[i].TickerText.rectTransform.anchoredPosition = newPos;

            // Every item moves by the same amount, e.g. speed 60 at deltaTime 0.5 gives 30 units.
            // With no items this stays 0 and the width is unchanged.
            lastMove = pos.x - newPos.x;

            // If the ticker is off screen, remove it.
            if (TickerItems[i].TickerText.rectTransform.anchoredPosition.x <
                -TickerItems[i].TickerText.preferredWidth) {
                // Step the index back so the item shifted into slot i is not skipped.
                TickerItem tI = TickerItems.TakeAt(i);
                Destroy(tI.gameObject);
                i--;
            }
        }

        // CurrentTextWidth tracks the right edge of the last item, so it shrinks by the scroll
        // distance.
        CurrentTextWidth -= lastMove;
    }

    /// <summary>
    /// Invoked by the ScreenManager only. Toggles visibility based on given UI-screen stack.
    /// </summary>
    /// <param name="screenStack"> The stack of UIScreens. </param>
    public void SetNewsTickerState(List<UIScreen> screenStack) {
        // check all screens, going from the highest layer until a opaque screen (or the end of the stack) is reached.
        // Determine the visibility for the ticker only based on them
        bool tickerVisibilitySet = false;
        for (int i = screenStack.Count - 1; i >= 0; i--) {
            // check if the canvases of the UIScreen exist, and determine if this ticker's render mode needs to be changed
            if (screenStack[i].Canvases.Count > 0) {
                if (screenStack[i].Canvases[0] != null) {
                    NewsTickerCanvas.worldCamera = screenStack[i].Canvases[0].worldCamera;
                }
            } else {
                // This branch can run for any screen the loop reaches, and a lower screen with a
                // canvas may set the camera again.
                Debug.LogError(Topic.UI, "News Ticker falling back to Overlay render mode because the topmost screen doesn't have a canvas! Whaaaat?!");
                NewsTickerCanvas.worldCamera = null;
            }

            // check the flag for this UI-screen
            if (screenStack[i].HasNewsTicker) {
                gameObject.SetActive(true);
                // Sorts one below the flagged screen's stack index, so index 0 gives -1.
                NewsTickerCanvas.sortingOrder = i - 1;
                tickerVisibilitySet = true;
                break;
            } else if (screenStack[i].IsOpaque) {
                // if the UIScreen's flag is not set, but the screen is opaque, disable the ticker
                gameObject.SetActive(false);
                tickerVisibilitySet = true;
                break;
            }
        }

        // An empty stack, or one with no flagged or opaque screen, hides the ticker.
        if (!tickerVisibilitySet) {
            gameObject.SetActive(false);
        }
    }
}
