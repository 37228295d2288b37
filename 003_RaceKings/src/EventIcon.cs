/*
 * Drives one event icon on the event feed. SetEvent picks the first visible, non-debug event whose
 * tag matches EventTag, and Update then restyles the icon every frame according to whether that
 * event is active. Init must run first, because it records the default timer and name positions
 * and creates the popup tile that SetEvent and the click handlers use. A click may first hand off
 * to an upsell dialog; it then opens the tile over a modal background with a scale and fade
 * animation, and cancelling hides both. ForceActive, ForceInactive and AllowParticles are static,
 * so every icon shares them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;

public class EventIcon : MonoBehaviour
{
    [Header("Event")]
    public bool UseEventTagForName;
    public eEventTag EventTag;
    
    [Header("Icon")]
    public Text EventName;
    public Image[] ActiveImages;
    public ParticleSystem ActiveParticles;
    public Image InactiveImage;
    public TimerDisplay Timer;
    public Image EventNameTextBox;
    public Sprite ActiveTextBox;
    public Sprite InactiveTextBox;
    /// <summary>
    /// Added to the default local Y position only while the event is inactive. For example, -10
    /// shifts the timer 10 units down.
    /// </summary>
    public float InactiveTimerOffset = -10;
    public float InactiveEventNameOffset = 10;
    public Image CarTick;
    public Image CarCross;
    public bool EligibleForEvent { get; private set; }
    public GameObject EventTilePrefab;

    [Header("Colors")]
    public Color ActiveTextColor;
    public Color InactiveTextColor;
 
    /// <summary>
    /// ForceInactive overrides this; see EventActive.
    /// </summary>
    public static bool ForceActive { get; set; }
    public static bool ForceInactive { get; set; }
    /// <summary>
    /// Cleared while any popup is open and set again on cancel. Because it is static, one open
    /// popup hides the particles on every icon.
    /// </summary>
    public static bool AllowParticles { get; set; }
    public bool Pulse { get; set; }

    private EventFeedScreen EventFeedScreen;
    private RaceEvent RaceEvent;
    private EventTile EventTile;
    private Button ModalBackground;
    private Image ActivePrize;

    private bool ShowElligibility;

    private Vector3 DefaultTimerPos;
    private Vector3 DefaultEventNamePos;

    void Awake()
    {
        // Icons start hidden and are shown only once SetEvent finds a matching event.
        gameObject.SetActive(false);
    }

    public void Init(EventFeedScreen eventFeedScreen, Transform eventTileParent, Button modalBackground, bool showElligibility)
    {
        EventFeedScreen = eventFeedScreen;
        ModalBackground = modalBackground;
        ShowElligibility = showElligibility;

        // These must be captured before Update applies the inactive offsets. Otherwise the
        // defaults would already include a shift.
        DefaultTimerPos = Timer.transform.localPosition;
        DefaultEventNamePos = EventNameTextBox.transform.localPosition;
        
        GameObject newTile =  GameObject.Instantiate(EventTilePrefab) as GameObject;
        newTile.transform.SetParent(eventTileParent, false);
        EventTile = newTile.GetComponentInChildren<EventTile>();
        // Clears any existing listeners so the cancel button closes only this icon's popup.
        EventTile.CancelButton.onClick.RemoveAllListeners();
        EventTile.CancelButton.onClick.AddListener(() => CancelPopup());
        EventTile.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns true only when an event is held and it has expired.
    /// </summary>
    public bool NeedsEventUpdate()
    {
        if (RaceEvent == null)
        {
            return false;
        }

        RaceEvent.ClearCachedTimes();

        if (RaceEvent.IsExpired())
        {
            return true;
        }

        return false;
    }

    public bool SetEvent(List<RaceEvent> raceEvents)
    {
        int now = ServerClock.ServerUnixTime;

        List<RaceEvent> filteredEvents = raceEvents.FindAll(x =>
            {
                if (x.DebugEvent)
                {
                    return false;
                }

                if (x.Tag != EventTag.ToString())
                {
                    return false;
                }

                if (!x.IsVisible())
                {
                    return false;
                }
                return true;
            });   

        // With no match, the event is dropped, the tile's attract state is turned off and the icon
        // is hidden.
        if (filteredEvents.Count == 0)
        {
            Debug.LogWarning(Topic.Events, "Can't find event with {0} tag for {1} icon!", EventTag, this.name);
            RaceEvent = null;
            EventTile.SetAttractState(false);
            gameObject.SetActive(false);
            return false;
        }

        // When several events share the tag, the first in list order wins.
        RaceEvent = filteredEvents[0];

        if (UseEventTagForName)
        {
            EventName.text = Language.Get("TEXT_EVENT_TYPE_" + EventTag.ToString());
        } else
        {
            EventName.text = Language.Get(RaceEvent.LocalisedTextTag);
        }

        EventTile.Initialise(RaceEvent, true, true);

        if (RaceEvent.IsActive())
        {
            EventTile.SetAttractState(true);
        }

        gameObject.SetActive(true);

        // Called directly so the styling is correct immediately rather than on the next frame.
        Update();

        return true;
    }    


    public bool EventActive()
    {
        if (RaceEvent == null)
        {
            return false;
        }

        // If both ForceActive and ForceInactive are true, the result is false.
        return ((RaceEvent.IsActive() || ForceActive) && !ForceInactive);
    }

    void Update()
    {
        bool eventActive = EventActive();

        foreach (Image image in ActiveImages)
        {
            image.enabled = eventActive;
        }

        ActiveParticles.gameObject.SetActive(eventActive && AllowParticles);
        InactiveImage.enabled = !eventActive;
        EventNameTextBox.sprite = !eventActive ? InactiveTextBox : ActiveTextBox;

        Timer.transform.localPosition = !eventActive ? DefaultTimerPos + new Vector3(0.0f, InactiveTimerOffset, 0.0f) : DefaultTimerPos;
        EventNameTextBox.transform.localPosition = !eventActive ? DefaultEventNamePos + new Vector3(0.0f, InactiveEventNameOffset, 0.0f) : DefaultEventNamePos;

        // Update reads RaceEvent without a null check. SetEvent activates the object only after
        // assigning an event, and hides it when clearing one.
        EligibleForEvent = RaceEvent.IsPlayerEligibleInAnyOwnedCar();

        // The tick and cross images are optional, but both must be assigned for either to show.
        if (CarTick != null && CarCross != null)
        {
            CarTick.gameObject.SetActive(EligibleForEvent && ShowElligibility);
            CarCross.gameObject.SetActive(!EligibleForEvent && ShowElligibility);
        }

        EventName.color = !eventActive ? InactiveTextColor : ActiveTextColor;
        Timer.SetColour(!eventActive ? InactiveTextColor : ActiveTextColor);

        if (Pulse)
        {
            // Scale oscillates between 0.56 and 0.64, about every 1.26 s (2π/5). It uses real
            // time, so it is unaffected by the game's time scale.
            float scale = Mathf.Sin(Time.realtimeSinceStartup * 5.0f) * 0.04f + 0.6f;
            ActiveImages[0].transform.localScale = new Vector3(scale, scale, 1);
        }

        Timer.SetStart(RaceEvent.StartDate);
        Timer.SetEnd(RaceEvent.EndDate);

        // Prefix choice: "ends" while active, "starts" before the start date, and none otherwise,
        // such as after the end or while forced inactive before the end.
        if (eventActive)
        {
            Timer.Prefix = "TEXT_RACEEVENT_ENDS";
        } else if (RaceEvent.StartDate > ServerClock.ServerUnixTime)
        {
            Timer.Prefix = "TEXT_RACEEVENT_STARTS";
        } else
        {
            Timer.Prefix = string.Empty;
        }
    }

    public void OnClick()
    {
        // The upsell is only tried for active events once enough of the first-time flow is done.
        // When it returns true, the popup is left to the OnPopUpDelay callback.
        if (EventActive() && 
            EventFeedScreen.IsEnoughFTUEDoneForUpsell() && 
            EventFeedScreen.MaybeShowUpsellDialog(RaceEvent, OnPopUpDelay))
        {
            return;
        }
        
        OnPopup();
    }

    private void OnPopUpDelay()
    {
        StartCoroutine(OnPopUpDelayCoroutine());
    }

    private IEnumerator OnPopUpDelayCoroutine()
    {
        yield return new WaitForSeconds(0.25f);

        OnPopup();
    }

    void OnPopup()
    {
        AllowParticles = false;

        EventTile.gameObject.SetActive(true);
        ModalBackground.gameObject.SetActive(true);

        ModalBackground.onClick.RemoveAllListeners();
        // Rebinds the background so that clicking it closes this icon's tile.
        ModalBackground.onClick.AddListener(() => { CancelPopup(); });

        CanvasGroup popupCanvasGroup = EventTile.GetComponent<CanvasGroup>();
        CanvasGroup modalCanvasGroup = ModalBackground.GetComponent<CanvasGroup>();

        CoroutineLoop peekLoop = new CoroutineLoop(0.4f, (float t) =>
            {
                // The loop can outlive this icon. Unity's overloaded equality reports a destroyed
                // component as null.
                if (this == null)
                {
                    return;
                }
                
                // For t from 0 to 1, scale overshoots: 0 at t=0, 1.0 at t=0.5, and settling at 1
                // at t=1. Popup alpha reaches 1 at t≈0.83, while the modal alpha stops at 0.66.
                float scale = Mathf.Sin(t * Mathf.PI) * 0.5f + t;
                popupCanvasGroup.transform.localScale = new Vector3(scale, scale, 1);
                popupCanvasGroup.alpha = Mathf.Min(t * 1.2f, 1.0f);
                modalCanvasGroup.alpha = Mathf.Min(t, 0.66f);
            });
        peekLoop.Start();
    }    

    private void CancelPopup()
    {
        // Re-enables particles for all icons.
        AllowParticles = true;
        EventTile.gameObject.SetActive(false);
        ModalBackground.gameObject.SetActive(false);
    }
}
