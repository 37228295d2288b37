/*
 * Builds the post-race results list and plays it one block after another. Setup reverses the given
 * blocks, sizes each to the canvas or screen, parents them under the list and keeps them as Items,
 * so it must run before StartAnimation. StartAnimation walks Items from last index to first,
 * sliding the list and fading in each block before awaiting that block's own Run. After the last
 * block, a tutorial opponent race branches on LocalPlayerWon. A win goes on to name entry or the
 * garage; a loss shows a dialog that restarts the tutorial track. LoadBlock instantiates block
 * prefabs by enum name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ResultsScreen : UIScreen
{
	
	/// <summary>
	/// Member names are appended to the Resources path in LoadBlock, so each must match a prefab
	/// name.
	/// </summary>
	public enum eResultsScreenBlock
	{
		FalseStartBlock,
		ResultBlock,
		TimeBlock,
		WinningsBlock,
		CornerComparisonBlock
	}

    [Header("ResultsScreen")]

    [SerializeField]
    private RectTransform ResultsListTransform;

    [SerializeField]
    private AnimationCurve TransitionAnim;

    [SerializeField]
    private UnityEngine.UI.Image Backdrop;

    /// <summary>
    /// Null until Setup runs; StartAnimation reads Items.Count directly.
    /// </summary>
    private List<ResultsScreenBlock> Items = null;

    private bool LocalPlayerWon = false;

    override protected void Awake()
    {
        base.Awake();
        Backdrop.enabled = false;
    }

    override protected void Start()
    {
        base.Start();

        // The backdrop, hidden in Awake, is only shown when this screen is not stacked over a
        // SynchronisingScreen.
        if (ScreenBelowUs() is SynchronisingScreen == false)
        {
            Backdrop.enabled = true;
        }
    }

    public void Setup(List<ResultsScreenBlock> ResultsScreenBlocks, bool localPlayerWon)
    {
       

        UI.Instance.ReactionTimes.Clear();

        // Reverses the caller's list in place and keeps the same list as Items. Passing [Result,
        // Time, Winnings] gives Items [Winnings, Time, Result]; StartAnimation visits indices 2,
        // 1, 0, so Result still plays first.
        ResultsScreenBlocks.Reverse();

        //Check canvas, if no height provided set height based on screen resolution
        Canvas canvas = GetComponentInChildren<Canvas>();
        float canvasHeight = canvas.GetComponent<RectTransform>().sizeDelta.y;

        foreach (ResultsScreenBlock block in ResultsScreenBlocks)
        {
          
            LayoutElement layoutElem = block.GetComponent<LayoutElement>();
            if (layoutElem != null)
            {
                // A canvas size of 0 or less falls back to the smaller screen dimension, e.g.
                // 1080x1920 gives 1080.
                if (canvasHeight <= 0) 
                {
                    if (Screen.width < Screen.height)
                    {
                        layoutElem.preferredHeight = Screen.width;
                    }
                    else
                    {
                        layoutElem.preferredHeight = Screen.height;
                    }
                   
                }
                else 
                {
                    layoutElem.preferredHeight = canvasHeight;
                }
            }

            // worldPositionStays false keeps the block's local layout values rather than its world
            // position.
            block.transform.SetParent(ResultsListTransform,false);
        }

        Items = ResultsScreenBlocks;
        LocalPlayerWon = localPlayerWon;
    }

    public IEnumerator<YieldInstruction> StartAnimation()
    {
        // With no blocks nothing runs, including the tutorial handling below.
        if (Items.Count > 0)
        {
            yield return new WaitForSeconds(0.75f);

            UIScreen UnderScreen = ScreenBelowUs();
            if (UnderScreen is SynchronisingScreen)
            {
                (UnderScreen as SynchronisingScreen).FadeOutText();
            }

            //Reset the anchored position of the list to the top ready for animating
            Vector2 anchoredPosition = ResultsListTransform.anchoredPosition;
            // Only y is reset; x keeps whatever the list already had.
            anchoredPosition.y = 0.0f;
            ResultsListTransform.anchoredPosition = anchoredPosition;

            //Start by having the last item active, then start coroutines in reverse order so the first item is always on top
            for (int itemIndex = Items.Count - 1; itemIndex >= 0; --itemIndex)
            {
                // Each slide finishes before the block's Run starts, and each Run finishes before
                // the next slide, so blocks play strictly one at a time.
                yield return StartCoroutine(TransitionToItem(itemIndex));
                yield return StartCoroutine(Items[itemIndex].Run());
            }

            // in a tutorial
            if (OnboardingLogic.IsTutorialOpponentRace())
            {
                NetworkManager.SetRaceControllerToStartState();
                AudioManager.FadeRaceSfx(AudioFadeType.Out);
                // done the tutorial, send user back to the first screen / the intro tutorial
                if (LocalPlayerWon == true)
                {
                    // won our first race, unlocking further features on the next garage screen
                    ProfileManager.PlayerProfile.SetOnboardingFlag(eOnboardingFlag.PlayedSecondRace);

                    // give them grant to spend
                    CoroutineHelper.StartCoroutine(global::FTUEServerCommands.GivePlayerInitialGrant());

                    // provide them with some music over the NE screen
                    AudioManager.StartMusic();

                    // Name entry is only shown when no social sign-in name is used; otherwise the
                    // flow goes straight to the garage.
                    if (NameEntryScreen.UseSocialSigninName() == false)
                    {
                        // a delay just to let the music get going
                        yield return new WaitForSeconds(0.5f);

                        NameEntryScreen NameEntry = ScreenManager.NewScreen<NameEntryScreen>();
                        // Runs when the player confirms a name: loads the garage, puts the event
                        // feed on top, then removes the name entry screen.
                        NameEntry.OnContinue = () =>
                        {
                            // load the garage, and force the event feed to sit ontop after they have entered their name
                            ApplicationExtension.LoadLevel("GarageScene");
                            ScreenManager.NewScreen<EventFeedScreen>();
                            ScreenManager.RemoveScreen(NameEntry, true);
                        };

                        // The results screen is removed as soon as name entry is created; it does
                        // not wait for OnContinue.
                        ScreenManager.RemoveScreen(this, true);

                        AnalyticsManager.OnNameEntry(false);
                    }
                    else
                    {
                        // go back to screens
                        ApplicationExtension.LoadLevel("GarageScene");
                        ScreenManager.NewScreen<EventFeedScreen>();
                        ScreenManager.RemoveScreen(this, true);

                        AnalyticsManager.OnNameEntry(true);
                    }
                }
                //lost our first race
                else
                {
                    bool isFalseStart = false;
                    // Exact type comparison, so only a ResultsScreenFalseStartBlock itself counts,
                    // not a subclass of it.
                    foreach (ResultsScreenBlock block in Items)
                    {
                        if (block.GetType() == typeof(ResultsScreenFalseStartBlock))
                        {
                            isFalseStart = true;
                            break;
                        }
                    }
                    // Title, text and button are given as text tags, not passed through
                    // Language.Get.
                    var b = new DialogBoxSettings { PrefabName = "DialogBox_Blank" };
                    if(isFalseStart == true)
                    {
                        b.Title = "TEXT_RESULTS_SCREEN_FALSE_START";
                        b.Text = "TEXT_FTUE_LAUNCH_TUTORIAL_FALSE_START_DIALOG_TEXT_THROTTLE";
                    }
                    else
                    {
                        b.Title = "TEXT_RESULTS_SCREEN_YOU_LOST";
                        b.Text = "TEXT_FTUE_LAUNCH_TUTORIAL_LOST_DIALOG_TEXT";
                    }
                    b.AddButton("TEXT_CONTINUE", ()=>
                    {
                        AudioManager.PlaySfx(SFX.UI.Select);
                        // Continue replays the tutorial: it opens the intro screen, loads the
                        // trainyard tutorial track's LOD scene, then removes this screen.
                        ScreenManager.NewScreen<IntroScreen>();
                        ApplicationExtension.LoadLevel(Scene.GetActiveLodSceneName("TrackTrainyardFTUE"));
                        ScreenManager.RemoveScreen(this, true);

                    }, true);
                    ShowDialogBox(b);
                }
            }
        }
    }

    private IEnumerator TransitionToItem(int itemIndex)
    {
        // Max only guards negative indices; an index at or past Count still throws.
        ResultsScreenBlock currentItem = Items[Mathf.Max(0, itemIndex)];
        CanvasGroup canvasGroup = currentItem.GetComponent<CanvasGroup>();

        float startY = ResultsListTransform.anchoredPosition.y;
        // The list moves by the item's height, e.g. startY 0 and height 1080 give targetY -1080
        // and travel -1080. Each item needs a RectTransform and a CanvasGroup.
        float targetY = startY - currentItem.GetComponent<RectTransform>().rect.height;
        float travelDistance = targetY - startY;

        // Alongside the slide, the item's CanvasGroup alpha follows a cubic ease-in of the same
        // progress.
        yield return new CoroutineLoop(0.5f,
        (progress) =>
        {
            //Slide the list
            Vector2 anchoredPosition = ResultsListTransform.anchoredPosition;
            // With a curve running from 0 to 1, the list starts displaced by travelDistance (-1080
            // in the example) and eases back to startY, so the new item slides into place.
            anchoredPosition.y = startY + (travelDistance * (1.0f - TransitionAnim.Evaluate(progress)));
            ResultsListTransform.anchoredPosition = anchoredPosition;

            //Fade in the item
            canvasGroup.alpha = EasingFunctions.CubicEaseIn(progress);
        }).Start();
    }

    public static ResultsScreenBlock LoadBlock(eResultsScreenBlock blockToLoad)
    {
        // The enum value's name completes the path, e.g. ResultBlock loads ".../Result
        // Entries/ResultBlock".
        GameObject blockPrefab = Resources.Load<GameObject>("Screens/ResultsScreen/Result Entries/" + blockToLoad);
        GameObject block = Instantiate(blockPrefab) as GameObject;

        ResultsScreenBlock teamEntryBlock = block.GetComponent<ResultsScreenBlock>();
        // A prefab without a ResultsScreenBlock is destroyed and null is returned, so callers must
        // check the result.
        if (teamEntryBlock == null)
        {
            Destroy(block); // clean up if the prefab didnt have an entry block on it
        }
        return teamEntryBlock;
    }
}
