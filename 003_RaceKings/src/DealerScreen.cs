/*
 * Runs the personal car dealer screen. It fetches the player's dealer inventory, builds one slot
 * per car from a hidden template and waits until every car's snapshot has rendered. It then fades
 * out a loading overlay and selects the first car. Selecting a car points the CarCreator at that
 * variant and fills the central tag and the cost buttons, and the secondary stats once the 3D car
 * loads. Purchase and reserve go through an affordability check that picks a confirmation or funds
 * popup. Confirmed actions and automatic replacement of expired slots go out as one dealership
 * event request guarded by ProcessingAction, and each reply updates profile state first and the
 * screen second, sliding the affected slots out and back in.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Handles the UI and interactions on the 'personal car dealer' screen
/// </summary>
[DebuggableClass(DebugPanelFlags.StaticOnly)]
public class DealerScreen : UIScreen
{
    #region Debug Settings
    // Low-impact debug logging. The level of this topic is controlled by
    // DebugStorage_CarConfigurations.asset.
    private const Topic LogTopic = Debug.LogTopic_CarConfigurations;
    #endregion // Debug Settings

    /// <summary>
    /// Awake and Start use several of these inspector references directly, with no null checks, so
    /// each must be assigned on the prefab.
    /// </summary>
    [Header("Dealer Screen")]

    [SerializeField]
    private GameObject Timer;
    [SerializeField]
    private Image CarTimerIcon;
    [SerializeField]
    private TimerDisplay CarExpiry;
    [SerializeField]
    private CarDealerCarTag MainCarTag;
    [SerializeField]
    private Text DeliverySpeedText;
    /// <summary>
    /// Inactive template cloned once per dealer car. Start reads its RectTransform size to pick the
    /// snapshot resolution and sets its CanvasGroup alpha to 0, so every clone starts invisible
    /// until SlideSlotIn sets its alpha back to 1.
    /// </summary>
    [SerializeField]
    private GameObject DealerSlotTemplate;
    [SerializeField]
    private ScrollRect DealerList;
    [SerializeField]
    private RectTransform LeftPanel;
    [SerializeField]
    private RectTransform RightPanel;
    /// <summary>
    /// Shown and moved in front from Awake onward. Once every snapshot is ready, Update stops it
    /// blocking raycasts and fades its alpha from 1 to 0 over half a second.
    /// </summary>
    [SerializeField]
    private CanvasGroup LoadingOverlay;
    [SerializeField]
    private Text LoadingText;
    /// <summary>
    /// Filled by UpdateProgress, which sets anchorMax.x to the fraction of snapshots taken.
    /// </summary>
    [SerializeField]
    private Image ProgressBarFill;
    /// <summary>
    /// Shown only when the player holds at least one pro pack token for the selected car's
    /// manufacturer and class.
    /// </summary>
    [SerializeField]
    private GameObject PPIndicator;
    [SerializeField]
    private Text PPCount;
    [SerializeField]
    private UpgradesScreenSecondaryStats Stats;

    /// <summary>
    /// Full type name of the screen that the back buttons open. It is set by ReturnToScreen, and
    /// when it is empty the UI back button does not open another screen.
    /// </summary>
    private string ReturnScreen;
    private CarCreator CarCreator;
    /// <summary>
    /// Slots in the order of the sorted inventory. Keyboard navigation and the first selection in
    /// Update index into this list.
    /// </summary>
    private List<CarDealerCarSlot> DealerCarSlots;
    private CarDealerCarSlot SelectedCarSlot;
    /// <summary>
    /// Hard-currency price of the selected car, used for the buy and reserve button costs.
    /// </summary>
    private int CarCost;
    /// <summary>
    /// Stays -1 until the server inventory arrives. It gates the loading check in Update, is the
    /// divisor of the progress bar and can be lowered when the server's slot indices are out of
    /// sync.
    /// </summary>
    private int InventorySize = -1;
    /// <summary>
    /// Slots still waiting to slide in. ReplaceExpiredSlots only runs while this is empty and skips
    /// any slot listed here.
    /// </summary>
    private List<CarDealerCarSlot> UninitialisedCarSlots = new List<CarDealerCarSlot>();
    /// <summary>
    /// Scratch list that ReplaceExpiredSlots fills and clears within one call.
    /// </summary>
    private List<CarDealerCarSlot> ExpiredCarSlots = new List<CarDealerCarSlot>();
    /// <summary>
    /// Slots sent in a dealership request whose slide-out and replacement are still pending. They
    /// are excluded from expiry checks, matched to replacement cars by ServerSlotIndex and removed
    /// once they slide back in.
    /// </summary>
    private List<CarDealerCarSlot> AwaitingReplacementCarSlots = new List<CarDealerCarSlot>();
    private int SnapshotWidth;
    private int SnapshotHeight;
    /// <summary>
    /// Counts completed snapshot callbacks. When it reaches InventorySize, Update treats loading as
    /// finished.
    /// </summary>
    private int SnapshotsTaken;
    /// <summary>
    /// The hub camera's projection with its horizontal centre shifted away from the left panel,
    /// computed in Start and exposed read-only.
    /// </summary>
    public Matrix4x4 DealerProjectionMatrix { get; private set; }
    /// <summary>
    /// Set once by Update when every snapshot is in. It gates the purchase buttons, the slide-in
    /// animations, the FTUE list prompt and the Android back handling.
    /// </summary>
    private bool LoadedAllSnapshots;
    /// <summary>
    /// True while a dealership request is in flight. It blocks new selections, the UI purchase and
    /// reserve actions and further requests until the response callback clears it.
    /// </summary>
    private bool ProcessingAction;

    /// <summary>
    /// Both are null when the active nav panel has no such button, so every use checks for null.
    /// They are reassigned on each selection by the Show* nav panel methods.
    /// </summary>
    private NavPanelButton ReserveButton;
    private NavPanelButton PurchaseButton;
    /// <summary>
    /// Tracks whether the FTUE car-list highlight is showing, so ShowCarListInfo only changes it
    /// when the requested state differs.
    /// </summary>
    private bool FTUEShowingCarListInfo = false;
    /// <summary>
    /// Set the first time the FTUE purchase glow is applied, so the glow is applied only once.
    /// </summary>
    private bool FTUEPlayerBrowsingCars = false;

    private HubCamera HubCamera;
    /// <summary>
    /// Camera pose saved in Start before moving to the dealer view, and written back in OnDestroy.
    /// </summary>
    private Vector3 HubCameraPos;
    private Quaternion HubCameraRot;
    /// <summary>
    /// Added to this GameObject the first time secondary stats are computed, then reused.
    /// </summary>
    private CarUpgrades CarUpgrades;

    /// <summary>
    /// Raised by the debug panel and consumed by the next Update, which refetches the dealer list.
    /// </summary>
    private bool ForceCarDealerUpdate = false;

    #region UI Button Interaction

    /// <summary>
    /// Specify way to return to from the dealer (normally the garage screen is used, but the player may have come from the showroom)
    /// </summary>
    public void ReturnToScreen<TScreen>() where TScreen : UIScreen
    {
        // Only the type's full name is stored; OnBackButtonPressed and OnAndroidBackButtonPressed
        // later open the screen by that string.
        ReturnScreen = typeof(TScreen).ToString();
    }

    protected override void Awake()
    {
        // base.Awake runs first so the UIScreen setup exists before the loading UI is configured
        // here.
        base.Awake();
        DealerCarSlots = new List<CarDealerCarSlot>();
        // The CarCreator must be found before CarCreatorToDealerMode is called at the end of
        // Awake.
        CarCreator = FindObjectOfType<CarCreator>();

        // Set the loading text to say either "New car every X day" or "New car every X hour"
        int random = UnityEngine.Random.Range(0, 2);
        // Random.Range with int bounds excludes the upper bound, so random is 0 or 1: 0 picks the
        // "every day" text and 1 picks the "every hour" text.
        string displayText = random <= 0 ? "TEXT_DEALER_SCREEN_NEW_EVERY_DAY" : "TEXT_DEALER_SCREEN_NEW_EVERY_HOUR";
        LoadingText.text = Language.Get(displayText);

        // Set some initial states
        MainCarTag.gameObject.SetActive(false);
        PPIndicator.SetActive(false);
        Timer.gameObject.SetActive(false);

        LoadingOverlay.gameObject.SetActive(true);
        // Moving the overlay to the last sibling draws it above, and lets it catch input over, the
        // rest of the screen while slots load.
        LoadingOverlay.transform.SetAsLastSibling();

        CarCreatorToDealerMode();
        AnalyticsManager.OnDealerView();
    }

    protected IEnumerator Start()
    {
        base.Start();
        // The single yield defers everything below by one frame, so Start finishes after the first
        // frame of the screen has run.
        yield return null;
        // Snapshot size follows the template's size: the template's width and height are each
        // passed through GetRenderTargetSize.
        SnapshotWidth = CarPhotoStudio.GetRenderTargetSize((int)DealerSlotTemplate.GetComponent<RectTransform>().sizeDelta.x);
        SnapshotHeight = CarPhotoStudio.GetRenderTargetSize((int)DealerSlotTemplate.GetComponent<RectTransform>().sizeDelta.y);
        // Clones inherit this zero alpha, so new slots stay invisible until SlideSlotIn reveals
        // them.
        DealerSlotTemplate.GetComponent<CanvasGroup>().alpha = 0f;

        DealerSlotTemplate.SetActive(false);
        // The inventory request is asynchronous; slots appear later from its callback, and Update
        // watches InventorySize and SnapshotsTaken to know when loading is done.
        RequestPersonalCarDealerList();
        
        var slotCostsStatus = new GenericStatus();
        // Slot costs are fetched in the background and the status is not inspected here.
        // CheckAffordabilityAndShowPopup later reads the costs through GetCostOfSlot.
        StartCoroutine(SingletonBehaviour<SlotCostManager>.Instance.GetSlotCostsCoroutine(slotCostsStatus));

        if (CarDealerManager.InFTUEAndNotChosenCar)
        {
            // The coroutine disables the back button at once and shows the car-list highlight once
            // all snapshots are in.
            StartCoroutine(ShowChooseCarDialog());
        }

        HubCamera = FindObjectOfType<HubCamera>();
        if (HubCamera == null)
        {
            Error("Can't find HubCamera component!");
        }
        HubCamera.ControlsEnabled = true;
        // The current camera pose is saved before SetPosition moves it, so OnDestroy can put the
        // hub view back exactly.
        HubCameraPos = HubCamera.Camera.transform.position;
        HubCameraRot = HubCamera.Camera.transform.rotation;
        HubCamera.SetPosition(HubCamera.DealerCameraPos.position);
        HubCamera.ResetMotion();
        HubCamera.ResetRollRotation();

        Vector3[] rectCorners = new Vector3[4];
        LeftPanel.GetWorldCorners(rectCorners);
        // Corner coordinates are divided by the screen size and offset by 0.5 to form a normalised
        // rect. For example, an x of 250 on a 1000-pixel-wide screen gives 0.75.
        Rect uiRect = Rect.MinMaxRect((rectCorners[0].x / Screen.width) + 0.5f, 
                                       (rectCorners[0].y / Screen.height) + 0.5f,
                                       (rectCorners[2].x / Screen.width) + 0.5f, 
                                       (rectCorners[2].y / Screen.height) + 0.5f);
        // TouchExtents restricts camera touch control to this rect. OnDestroy resets it to the
        // full 0..1 area.
        HubCamera.TouchExtents = uiRect;
        HubCamera.Camera.fieldOfView = HubCamera.FovZoomDefault;

        Matrix4x4 projMat = HubCamera.Camera.projectionMatrix;
        // m02 is the projection's horizontal off-centre term, so the view centre shifts sideways
        // by the part of the screen the panel does not cover. For a rect width of 0.3, m02 becomes
        // 0.7.
        projMat.m02 = 1f - uiRect.width;
        DealerProjectionMatrix = projMat;
        ScrollRect scroller = GetComponentInChildren<ScrollRect>();
        // The first ScrollRect under this screen scrolls sixteen times faster than its configured
        // sensitivity.
        if(scroller != null)
            scroller.scrollSensitivity *= 16;
    }

    /// <summary>
    /// Undoes the dealer setup: restores the camera pose and projection, widens the touch area
    /// again, cancels pending snapshots and cancels any photo-studio car load.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (HubCamera.Camera != null)
        {
            // Reset these here rather then let the HubCamera update
            // them so that they are updated immediately. Attempts to move
            // car parts in ToApply will only work this frame (for some reason),
            // and FTUE break if this does not happen.
            HubCamera.Camera.transform.position = HubCameraPos;
            HubCamera.Camera.transform.rotation = HubCameraRot;
            HubCamera.ResetMotion();
            HubCamera.ResetRollRotation();
            
            // Undoes any custom projection so the camera goes back to the projection Unity
            // computes from its own settings.
            HubCamera.Camera.ResetProjectionMatrix();
        }
        // Rect(0, 0, 1, 1) gives the hub camera touch control over the whole screen again.
        HubCamera.TouchExtents = new Rect(0, 0, 1, 1);

        foreach (CarDealerCarSlot carSlot in DealerCarSlots)
        {
            // Slots whose data was never set are skipped because there is no variant ID to cancel.
            if (carSlot.CarData != null)
            {
                CarPhotoStudio.CancelSnapshot(carSlot.CarData.Item.CarVariantID);
            }
        }

        // A car still loading in the photo-studio slot is cancelled so a snapshot load does not
        // finish after the screen is gone.
        if (CarLoader.GetCarLoading(CarLoader.eSlot.PhotoStudio))
        {
            Info("Trying to bin the car in the PhotoStudio slot...");
            CarLoader.CancelLoad(CarLoader.eSlot.PhotoStudio);
        }
    }

    /// <summary>
    /// Points the CarCreator at the dealer. Loads go to Player0 while the FTUE car has not been
    /// chosen, and to Player otherwise. Completed loads report to LoadFinished, and the player's
    /// own car is hidden.
    /// </summary>
    private void CarCreatorToDealerMode()
    {
        CarCreator.DealerMode = true;
        CarCreator.CarLoadSlot = CarDealerManager.InFTUEAndNotChosenCar ?
                                    CarLoader.eSlot.Player0 : CarLoader.eSlot.Player;
        // Clearing the variant means nothing is shown until NewCarSelected assigns the first
        // dealer car.
        CarCreator.DealerCarVariant = null;
        CarCreator.LoadFinishedCallback = (LoadFinished);
        GameObject car = CarLoader.GetCar(CarLoader.eSlot.Player);
        if(car != null)
            car.SetActive(false);
    }

    /// <summary>
    /// Reverses CarCreatorToDealerMode. The opponent slot is cancelled if it is still loading and
    /// deleted otherwise, then a background memory cleanup starts and the player's car is
    /// re-enabled once its slot finishes loading.
    /// </summary>
    private void CarCreatorToHubMode()
    {
        CarCreator.DealerMode = false;
        CarCreator.CarLoadSlot = CarLoader.eSlot.Player;
        CarCreator.LoadFinishedCallback = null;
        if (CarLoader.GetCarLoading(CarLoader.eSlot.Opponent)) 
            CarLoader.CancelLoad(CarLoader.eSlot.Opponent);
        else 
            CarLoader.DeleteCar(CarLoader.eSlot.Opponent);
        MemoryCleanupManager.StartBackgroundCleanup("DealerScreen.CarCreatorToHubMode()");

        // !! NO WAIT !! Don't be tempted to switch back to the player's car too
        // early, it *won't* work-as-expected, because there's some animationey
        // stuff going on that is visible if we do it too quickly.

        CoroutineHelper.StartCoroutine(EnablePlayerCarWhenLoaded());
    }

    /// <summary>
    /// Wait until the player's car has loaded, and then switch to it
    /// </summary>
    private IEnumerator EnablePlayerCarWhenLoaded()
    {
        while (CarLoader.GetCarLoading(CarLoader.eSlot.Player))
        {
            yield return null;
        }

        GameObject playerCar = CarLoader.GetCar(CarLoader.eSlot.Player);
        if (playerCar != null)
        {
            playerCar.SetActive(true);
        }
    }

    /// <summary>
    /// Each frame this finishes the loading phase once, keeps the buy and reserve buttons in step
    /// with the car loader, triggers expired-slot replacement and handles the debug refresh flag.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        // Requires the inventory to be known (InventorySize no longer -1), at least one slot built
        // and every snapshot taken. For six cars it fires in the frame SnapshotsTaken reaches 6,
        // and LoadedAllSnapshots keeps it from firing again.
        if (DealerCarSlots.Count > 0 && InventorySize >= 0 && SnapshotsTaken >= InventorySize && !LoadedAllSnapshots)
        {
            LoadingOverlay.blocksRaycasts = false;
            // Progress runs from 0 to 1 over 0.5 seconds, so the overlay alpha goes from 1 to 0.
            NewCoroutineLoop(0.5f, delegate (float progress)
            {
                if (LoadingOverlay != null)
                    LoadingOverlay.alpha = 1 - progress;
            }).Start();

            MainCarTag.gameObject.SetActive(true);
            // The first slot is selected before LoadedAllSnapshots is set, so NewCarSelected does
            // not run the FTUE purchase prompt on this call.
            NewCarSelected(DealerCarSlots[0]);
            LoadedAllSnapshots = true;
        }

        //Enable the purchase button when all loading has completed
        if (LoadedAllSnapshots && 
            !CarLoader.GetCarLoading(CarCreator.CarLoadSlot) &&
            !CarCreator.CarChanged())
        {
            EnablePurchaseButtons();

            if (UninitialisedCarSlots.Count == 0)
            {
                // Expired slots are replaced only after every slide-in animation has finished and
                // removed its slot from UninitialisedCarSlots.
                ReplaceExpiredSlots();
            }
        }

        if (SelectedCarSlot != null)
        {
            // This check comes after the enable block, so an expired or sold selection always ends
            // the frame with its buttons disabled.
            if (SelectedCarSlot.CarExpiryDisplay.Finished || SelectedCarSlot.Sold)
            {
                DisablePurchaseButtons();
            }
        }

        if (ForceCarDealerUpdate)
        {
            // The flag is cleared after the request, so one debug press causes exactly one
            // refetch.
            RequestPersonalCarDealerList();
            ForceCarDealerUpdate = false;
        }
    }

    protected override void HandleKeyPresses()
    {
        base.HandleKeyPresses();

        // IndexOf returns -1 when nothing is selected, so Up then wraps to the last slot and Down
        // goes to the first.
        int selectedIndex = DealerCarSlots.IndexOf(SelectedCarSlot);
        bool newSelection = false;

        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            // Up and Down wrap around the list. With five slots, Up from index 0 goes to 4 and
            // Down from index 4 goes to 0.
            selectedIndex = selectedIndex >= 1 ? selectedIndex - 1 : DealerCarSlots.Count - 1;
            newSelection = true;
        }
        if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            selectedIndex = selectedIndex < DealerCarSlots.Count - 1 ? selectedIndex + 1 : 0;
            newSelection = true;
        }
        if (newSelection && DealerCarSlots.Count > 0)
        {
            Scrollbar scroll = RightPanel.GetComponentInChildren<Scrollbar>();
            // Maps the index onto a scrollbar whose value 1 is the first slot. With five slots,
            // index 1 gives 1 - 1/4 = 0.75.
            scroll.value = 1 - (float)selectedIndex / (DealerCarSlots.Count - 1);
            NewCarSelected(DealerCarSlots[selectedIndex]);
        }
    }

    /// <summary>
    /// Collects every slot whose server expiry has passed and that is neither still sliding in nor
    /// already awaiting replacement, then asks the server to replace them in one request. If
    /// DealershipRequest bails because another request is in flight, the slots are not marked as
    /// awaiting, so a later frame collects them again.
    /// </summary>
    private void ReplaceExpiredSlots()
    {
        foreach (CarDealerCarSlot slot in DealerCarSlots)
        {
            if (slot.CarData.Item.DealerSettings.HasDealerExpiryTime &&
                slot.TimeToRefresh < ServerClock.ServerTime &&
                !UninitialisedCarSlots.Contains(slot) &&
                !AwaitingReplacementCarSlots.Contains(slot))
            {
                ExpiredCarSlots.Add(slot);
            }
        }

        if (ExpiredCarSlots.Count > 0)
        {
            Info("Calling DealershipRequest(eMessageType.replace) for {0} cars", ExpiredCarSlots.Count);
            DealershipRequest(eMessageType.replace, ExpiredCarSlots);
            ExpiredCarSlots.Clear();
        }
    }

    /// <summary>
    /// Retrieve the player's user dealer list
    /// </summary>
    private void RequestPersonalCarDealerList()
    {
        // Rebuilds the list from scratch: the content is shown again, old slot objects are
        // destroyed and the list is cleared before the new inventory arrives.
        DealerList.content.gameObject.SetActive(true);
        foreach (CarDealerCarSlot carSlot in DealerCarSlots)
        {
            GameObject.Destroy(carSlot.gameObject);
        }
        DealerCarSlots.Clear();

        if(CarDealerManager.InFTUEAndNotChosenCar)
        {
            // During the FTUE car choice, the starter dealership is set up before the inventory is
            // requested.
            FTUEServerCommands.SetUpInitialStarterDealership();
        }

        CarDealerManager.GetDealerInventory(delegate (List<DealerSlot> inventory)
        {
            // The callback can arrive after this screen is gone; it then does nothing, not even
            // reset the unseen-car counter.
            if (IsDestroyed)
                return;

            CarDealerManager.NumUnseenCarsInInventory = 0;
            if (inventory != null)
            {
                // Setting InventorySize here lets Update compare it with SnapshotsTaken. A null
                // list sets it to 0 so the value is no longer the -1 "unknown" marker.
                InventorySize = inventory.Count;
                StartCoroutine(PopulateCarDealerList(inventory));
            }
            else
            {
                Error("ARG; the Personal Car Dealer list was null!");
                InventorySize = 0;
            }
        });
    }

    /// <summary>
    /// Sorts the inventory, checks the server's slot numbering, then builds one slot per frame,
    /// starts its snapshot and queues its slide-in animation.
    /// </summary>
    private IEnumerator PopulateCarDealerList(List<DealerSlot> inventory)
    {
        if (CarDealerManager.InFTUEAndNotChosenCar)
        {
            inventory.Sort(FtueCarSort);
        }
        else
        {
            inventory.Sort(NormalCarSort);
        }

        // The list counts as in sync when its highest SlotIndex equals its length, as with indices
        // 1 to 5 for five cars. With six cars and a highest index of 5, an error is logged and
        // InventorySize drops from 6 to 5.
        int max = inventory.Max(x => x.SlotIndex);
        if (max != inventory.Count)
        {
            Error("Dealership returned out of sync slots: max slot: {0}, inventory.Count: {1}!", max, inventory.Count);
            if (max < InventorySize)
                InventorySize = max;
        }
        
        // Only the first min(max, Count) sorted entries become slots. With six entries and a
        // highest index of 5, five slots are built.
        int limit = Math.Min(max, inventory.Count);
        for(int i = 0 ; i < limit ; ++i)
        {
            // The screen can be destroyed between frames of this loop, so each iteration checks
            // before building another slot.
            if (IsDestroyed)
            {
                yield break;
            }

            CarInventoryInstance newCar = new CarInventoryInstance(inventory[i].Car);
            // ServerSlotIndex is the server's numbering used in requests, while i is the position
            // in the displayed list passed to Initialise.
            newCar.ServerSlotIndex = inventory[i].SlotIndex;
            GameObject instance = Instantiate(DealerSlotTemplate);
            instance.name = "Dealer Slot {0}".Args(i);

            CarDealerCarSlot dealerSlot = instance.GetComponent<CarDealerCarSlot>();
            dealerSlot.transform.SetParent(DealerList.content.transform, false);
            dealerSlot.gameObject.SetActive(true);
            dealerSlot.ActionButtonCallback = NewCarSelected;
            dealerSlot.Initialise(newCar, i);
            DealerCarSlots.Add(dealerSlot);

            // UpdateProgress runs on each finished snapshot and advances SnapshotsTaken, which
            // ends loading in Update.
            dealerSlot.GetCarSnapshot(new Vector2(SnapshotWidth, SnapshotHeight), newCar.Item.CarVariantID, UpdateProgress);

            // Yields once per slot so instantiation and snapshot requests are spread over frames.
            yield return null;

            // Slide-ins are staggered by a quarter second: slot 0 waits 0.1s, slot 3 waits 0.85s,
            // counted after all snapshots are in.
            StartCoroutine(SlideSlotIn(dealerSlot, 0.1f + (i * 0.25f)));
        }
    }

    /// <summary>
    /// Parses each car's class string into the CarClass enum and orders by it first, then falls
    /// back to expiry order for cars of the same class.
    /// </summary>
    private int FtueCarSort(DealerSlot a, DealerSlot b)
    {
        CarPerformanceParams.CarClass newCarClass = a.Car.ModelData.Class.Parse<CarPerformanceParams.CarClass>();
        CarPerformanceParams.CarClass existingCarClass = b.Car.ModelData.Class.Parse<CarPerformanceParams.CarClass>();
        if (newCarClass != existingCarClass)
        {
            // Put the higher class cars at the end
            return newCarClass.CompareTo(existingCarClass);
        }
        return NormalCarSort(a, b);
    }

    /// <summary>
    /// Orders by dealer expiry timestamp, ascending, so the soonest-expiring car is listed first.
    /// </summary>
    private int NormalCarSort(DealerSlot a, DealerSlot b)
    {
        return a.Car.DealerSettings.CarDealerExpiryTime.CompareTo(b.Car.DealerSettings.CarDealerExpiryTime);
    }

    /// <summary>
    /// Update the central display based on the selected car
    /// </summary>
    private void NewCarSelected(CarDealerCarSlot carSlot)
    {
        if (ProcessingAction)
            return;

        if (LoadedAllSnapshots && CarDealerManager.InFTUEAndNotChosenCar)
            FTUE_ReadyToPurchaseCar();

        if (carSlot == SelectedCarSlot && !carSlot.ForceNewSelected)
            return;

        // Buttons stay disabled until Update sees the new car loaded; ForceNewSelected is reset so
        // the next reselection is ignored again.
        DisablePurchaseButtons();
        carSlot.ForceNewSelected = false;

        CarInventoryItem item = carSlot.CarData.Item;
        // Setting DealerCarVariant is what makes the CarCreator load this car, and its completion
        // arrives in LoadFinished.
        CarCreator.DealerCarVariant = item.CarVariantID;
        CarCost = item.Value.Hard;

        CarInventoryModel model = item.ModelData;
        MainCarTag.CarClassText.text = model.Class.ToUpper();
        MainCarTag.UpdateManufacturersBadge(model.Manufacturer);
        MainCarTag.CarName.text = Language.Get(model.ManufacturerName) + " " + Language.Get(item.LongName);
        MainCarTag.SetRarityAndVariantName(item.Rarity, item.VariantName);

        // Delivery speed is the inverse of the rarity multiplier, rounded to two decimals; a
        // multiplier of 0.75 gives 1.33.
        float deliverySpeed = (float)Math.Round(1f / UpgradeDeliverySpeeds.GetMultiplierForRarity(item.Rarity), 2);
        DeliverySpeedText.text = Language.Format("TEXT_UPGRADES_SCREEN_DELIVERY_SPEED", deliverySpeed);

        // During the FTUE car choice, only class C cars can be bought; other classes show the
        // coming-soon panel with no buttons.
        if (CarDealerManager.InFTUEAndNotChosenCar)
        {
            if (model.Class == "C")
            {
                ShowBuyButtonOnly();
            }
            else
            {
                ShowComingSoon();
            }
        }
        else
        {
            ShowBuyAndReserveButtons();
            ReserveButton.SetText(Language.Get("TEXT_DEALER_SCREEN_DIALOG_RESERVE_OPTION"));
            // Reservation costs a tenth of the price rounded up, so a 95 gold car reserves for 10.
            ReserveButton.SetButtonCost(Mathf.CeilToInt((float)CarCost * 0.1f), Currency.eType.Gold, true);

            ProPackTokens tokens = ProfileManager.PlayerProfile.GetProPackTokensForManufacturer(model.Manufacturer);
            // A manufacturer with no token record counts as zero tokens.
            int amount = tokens != null ? tokens.GetTokenCountForClass(model.Class) : 0;
            PPIndicator.SetActive(amount > 0);
            PPCount.text = string.Format("{0}X", amount);
        }

        // PurchaseButton is null when the coming-soon panel is active.
        if (PurchaseButton != null)
        {
            PurchaseButton.SetText(Language.Get("TEXT_BUY"));
            PurchaseButton.SetButtonCost(CarCost, Currency.eType.Gold, true);
        }
        MainCarTag.CarClassPanel.color = Colours.GetClassColour(model.Class);

        bool hasExpiryTime = item.DealerSettings.HasDealerExpiryTime;
        Timer.SetActive(hasExpiryTime);
        if (hasExpiryTime)
        {
            // The expiry is a Unix timestamp converted to DateTime for the countdown.
            CarExpiry.SetEnd(item.DealerSettings.CarDealerExpiryTime.FromUnixTimestamp());
        }

        // Assigned last so the same-slot check above compares against the previous selection.
        SelectedCarSlot = carSlot;
    }

    /// <summary>
    /// Completion callback from the CarCreator. `this == null` uses Unity's destroyed-object
    /// equality to detect a callback that arrives after the screen is gone.
    /// </summary>
    private void LoadFinished(GameObject car)
    {
        if (this == null || SelectedCarSlot == null)
        {
            Warn("LoadFinished() after DealerScreen destroyed for: {0}", car.name);
            return;
        }

        if (car == null)
        {
            Warn("Car load returned null");
            return;
        }

        Info("Finished loading car {0}, name: {1}", SelectedCarSlot.CarData.Item.CarVariantID.Quote(), car.name);
        // Stats are attributed to the selected slot at the time the load finishes.
        UpdateSecondaryStats(SelectedCarSlot, car.GetComponent<CarParams>());
    }

    /// <summary>
    /// Builds evaluation rules from the loaded car's parameters and the slot's upgrade status, then
    /// fills each of the four stat bars with its current 0..1 value, its maximum 0..1 value and its
    /// display value.
    /// </summary>
    private void UpdateSecondaryStats(CarDealerCarSlot carSlot, CarParams carParams)
    {
        if (CarUpgrades == null)
        {
            CarUpgrades = gameObject.AddComponent<CarUpgrades>();
        }

        CarUpgradeStatus carUpgradeStatus = carSlot.CarData.Status.CarUpgradeStatus;
        CarEvaluationRules rules = new CarEvaluationRules(carParams, carUpgradeStatus, CarUpgrades);
        Stats.SetAccelerationProgress(rules.GetStraights01(), rules.GetStraightsMax01(), 0, rules.GetStraightsValue(), 0, 0);
        Stats.SetAgilityProgress(rules.GetAgility01(), rules.GetAgilityMax01(), 0, rules.GetAgilityValue(), 0, 0);
        Stats.SetStabilityProgress(rules.GetBalance01(), rules.GetBalanceMax01(), 0, rules.GetBalanceValue(), 0, 0);
        Stats.SetGripProgress(rules.GetGrip01(), rules.GetGripMax01(), 0, rules.GetGripValue(), 0, 0);
    }

    private void UpdateProgress()
    {
        // Each finished snapshot advances the bar; with eight cars, the third callback sets the
        // fill to 3/8 = 0.375.
        SnapshotsTaken++;
        ProgressBarFill.rectTransform.anchorMax = new Vector2((float)SnapshotsTaken / InventorySize, 1);
    }

    /// <summary>
    /// Moves the slot off screen to the right at once, waits until every snapshot is in, waits its
    /// staggered delay, then reveals it and slides it back to its layout position.
    /// </summary>
    private IEnumerator<YieldInstruction> SlideSlotIn(CarDealerCarSlot slot, float delay)
    {
        RectTransform rectTrans = slot.Group.GetComponent<RectTransform>();
        Vector2 start = OffScreenPosition(rectTrans);
        Vector2 end = rectTrans.anchoredPosition;
        rectTrans.anchoredPosition = start;

        //This is just so the dealership car slots stay on the same tween tracks
        UninitialisedCarSlots.Add(slot);
        // Waits for both conditions, so no slot starts moving before the whole list has loaded.
        while (!LoadedAllSnapshots || SnapshotsTaken < InventorySize)
        {
            yield return null;
        }

        // Time.deltaTime is summed per frame so the delay counts frames' real duration.
        for (float timer = 0; timer < delay; timer += Time.deltaTime)
        {
            yield return null;
        }

        // The slot may have been destroyed by a list rebuild meanwhile, and Unity's null check
        // then skips the animation.
        if (slot != null)
        {
            slot.GetComponent<CanvasGroup>().alpha = 1;
            yield return StartCoroutine(SlideSlot(rectTrans, start, end));
        }

        // Removal happens even for a destroyed slot, so UninitialisedCarSlots can empty and expiry
        // replacement can start.
        UninitialisedCarSlots.Remove(slot);
    }

    /// <summary>
    /// Slides a slot out of view and disables its button, then waits until UpdateCarSlot clears
    /// DeferredReplacement after the replacement snapshot arrives. It then slides the slot back,
    /// re-enables it, drops it from AwaitingReplacementCarSlots and refreshes the centre display
    /// when it is the selected slot.
    /// </summary>
    private IEnumerator<YieldInstruction> DeferredReplaceInDealerList(CarDealerCarSlot slotToReplace)
    {
        slotToReplace.DeferredReplacement = true;

        RectTransform slotRectTransform = slotToReplace.Group.GetComponent<RectTransform>();
        Vector2 originalPosition = slotRectTransform.anchoredPosition;
        Vector2 targetPosition = OffScreenPosition(slotRectTransform);
        slotToReplace.ActionButton.interactable = false;

        yield return StartCoroutine(SlideSlot(slotRectTransform, originalPosition, targetPosition));

        // DeferredReplacement is cleared only by the snapshot callback in UpdateCarSlot, so a slot
        // with no replacement stays off screen.
        while (slotToReplace.DeferredReplacement)
            yield return null;

        yield return StartCoroutine(SlideSlot(slotRectTransform, targetPosition, originalPosition));

        slotToReplace.ActionButton.interactable = true;
        AwaitingReplacementCarSlots.Remove(slotToReplace);
        
        // Compares display indices, since the same slot object now shows a different car.
        if (slotToReplace.Index == SelectedCarSlot.Index)
        {
            slotToReplace.ForceNewSelected = true;
            NewCarSelected(slotToReplace);
        }
    }

    /// <summary>
    /// Moves the transform from start to end over duration seconds, with the eased fraction of
    /// elapsed time. It stops early if the transform is destroyed and snaps exactly to end when
    /// done.
    /// </summary>
    private IEnumerator<YieldInstruction> SlideSlot(RectTransform rectTransform, Vector2 start, Vector2 end, float duration = 0.4f)
    {
        if (rectTransform == null)
            yield break;

        float timer = 0;
        while (timer < duration)
        {
            rectTransform.anchoredPosition = Vector2.Lerp(start, end, EasingFunctions.CubicEaseOut(timer / duration));
            yield return null;

            // Checked after each frame because the slot can be destroyed while the animation
            // waits.
            if (rectTransform == null)
                yield break;

            timer += Time.deltaTime;
        }
        rectTransform.anchoredPosition = end;
    }

    /// <summary>
    /// A 400-unit-wide slot is placed 440 units to the right of its current anchored position.
    /// </summary>
    private Vector2 OffScreenPosition(RectTransform rectTransform)
    {
        //This makes the dealer slots slide in from the right
        return rectTransform.anchoredPosition + rectTransform.rect.width * 1.1f * Vector2.right;
    }

    /// <summary>
    /// Used when player is buying a car
    /// </summary>
    public void UI_Purchase()
    {
        // Bound to the buy button; a request in flight ignores the press.
        if (ProcessingAction)
            return;

        CheckAffordabilityAndShowPopup(false);
    }

    /// <summary>
    /// Used when player is reserving a car
    /// </summary>
    public void UI_Reserve()
    {
        if (ProcessingAction)
            return;

        CheckAffordabilityAndShowPopup(true);
    }

    /// <summary>
    /// FTUE pick: sends a purchase request for the selected slot directly, with no affordability
    /// popup.
    /// </summary>
    public void UI_FTUE_ChooseCar()
    {
        if (ProcessingAction)
            return;

        DisablePurchaseButtons();
        DealershipRequest(eMessageType.purchase, null);
        ProcessingAction = true;
    }

    #endregion // UI Button Interaction

    #region Back Button
    /// <summary>
    /// The CarCreator goes back to hub mode before the return screen is opened, whether or not a
    /// return screen is set.
    /// </summary>
    public override void OnBackButtonPressed()
    {
        // UI back button
        base.OnBackButtonPressed();
        CarCreatorToHubMode();
        if (string.IsNullOrEmpty(ReturnScreen) == false)
            ScreenManager.NewScreen(ReturnScreen);
    }

    /// <summary>
    /// Returns true when it handled the press. It either opens the return screen or, during the
    /// FTUE choice after loading, shows the quit popup with the purchase prompt as its callback;
    /// otherwise it leaves the press to others.
    /// </summary>
    public override bool OnAndroidBackButtonPressed()
    {
        // Android back button
        if (string.IsNullOrEmpty(ReturnScreen) == false)
        {
            CarCreatorToHubMode();
            ScreenManager.NewScreen(ReturnScreen);
            return true;
        }
        else if (LoadedAllSnapshots && CarDealerManager.InFTUEAndNotChosenCar)
        {
            QuitUtilities.ShowPopup(FTUE_ReadyToPurchaseCar);
            return true;
        }

        return false;
    }
    #endregion // Back Button

    #region Dialogs
    /// <summary>
    /// Decides which popup to show from the player's premium balance, the car's hard price, its
    /// reserve price and the cost of the next car slot. For example, price 500, balance 300, five
    /// slots and four cars gives room for the car, cannot buy, can reserve for 50 and so offers the
    /// reservation outside the FTUE. A price of 0 makes every afford flag false, so only funds
    /// popups can appear.
    /// </summary>
    public void CheckAffordabilityAndShowPopup(bool wantsToReserveCar)
    {
        PlayerProfile profile = ProfileManager.PlayerProfile;
        CarInventoryItem selectedItem = SelectedCarSlot.CarData.Item;
        int purchaseCost = selectedItem.Value.Hard;
        int reserveCost = Mathf.CeilToInt(purchaseCost * 0.10f);
        // Prices the next slot after those already owned: with five owned slots, this is the cost
        // of slot 6.
        int carSlotCost = SingletonBehaviour<SlotCostManager>.Instance.GetCostOfSlot(profile.OwnedCarSlots + 1);

        // Do they have a free car slot?
        bool hasRoomForCar = profile.OwnedCarSlots > profile.OwnedCars.Count;

        // Can they afford the car?
        bool canAffordCar = selectedItem.Value.Hard > 0 && profile.CurrentPremium >= selectedItem.Value.Hard;

        // Can they afford the car and a carslot
        bool canAfford = selectedItem.Value.Hard > 0 && profile.CurrentPremium >= (selectedItem.Value.Hard + carSlotCost);

        // Can they afford a reservation and the carslot
        bool canAffordReserveAndSlot = selectedItem.Value.Hard > 0 && profile.CurrentPremium >= (reserveCost + carSlotCost);

        // Can they afford to reserve?
        bool canAffordReserveOnly = selectedItem.Value.Hard > 0 && profile.CurrentPremium >= reserveCost;

        float timeToExpiry = 0;
        if (SelectedCarSlot.HasExpiryTime)
        {
            DateTime expiry = selectedItem.DealerSettings.CarDealerExpiryTime.FromUnixTimestamp();
            // Whole seconds until expiry, rounded down, so 90.7s gives 90. It stays 0 for cars
            // without expiry, which ChangeButtonsOnExpiry treats as no timer.
            timeToExpiry = Mathf.Floor((float)(expiry - ServerClock.ServerTime).TotalSeconds);
            Info("Expires in {0}s", timeToExpiry);
        }

        if (wantsToReserveCar)
        {
            // They've selected reserve option
            if (canAffordReserveOnly)
            {
                if (hasRoomForCar)
                {
                    // Simple case - just confirm
                    ShowReserveConfirmationPopup(reserveCost, timeToExpiry);
                }
                else if (canAffordReserveAndSlot)
                {
                    // The player has the money for the reservation, but has to buy a carslot in order to hold the reservation
                    ShowCarSlotRequiredForReservationPopup(reserveCost, timeToExpiry);
                }
                else
                {
                    // The player can't afford to reserve and to buy a carslot
                    ShowInsufficientFundsToBuyCarSlotPopup();
                }
            }
            else
            {
                // The simple case - the player selected reservation but can't afford it
                ShowInsufficientFundsToReservePopup();
            }
        }
        else
        {
            // They've selected buy option

            // They didn't select reserve, but are there any other consequences?
            if (!canAffordCar)
            {
                // During the FTUE car choice, the buy path never turns into a reservation offer.
                if (canAffordReserveOnly && !CarDealerManager.InFTUEAndNotChosenCar)
                {
                    // If player cannot afford the purchase, but can afford the reservation
                    // Hard CTA here to make the player reserve it
                    // Interrupt the process of purchase and take them through the reservation flow
                    if (hasRoomForCar)
                    {
                        ShowOfferReservationPopup(reserveCost, timeToExpiry);
                    }
                    else if (canAffordReserveAndSlot)
                    {
                        ShowOfferCarSlotAndReservationPopup(reserveCost, timeToExpiry);
                    }
                    else
                    {
                        ShowInsufficientFundsToPurchasePopup();
                    }
                }
                else
                {
                    //Can't afford to purchase cars
                    ShowInsufficientFundsToPurchasePopup();
                }
            }
            else
            {
                // The player can afford the car, do they have a free car slot?
                if (hasRoomForCar)
                {
                    // Simple case - just show an 'are you sure?'
                    ShowPurchaseConfirmationPopup(purchaseCost, timeToExpiry);
                }
                else if (canAfford)
                {
                    // The player has to buy a car slot in order to store the car
                    ShowCarSlotRequiredToPurchasePopup(purchaseCost, timeToExpiry);
                }
                else if (canAffordReserveAndSlot)
                {
                    // If player cannot afford the purchase and carslot, but can afford the reservation and carslot
                    // Hard CTA here to make the player reserve it
                    // Interrupt the process of purchase and take them through the reservation flow
                    ShowOfferCarSlotAndReservationPopup(reserveCost, timeToExpiry);
                }
                else
                {
                    // We need both room for a car and the ability to pay for it
                    ShowInsufficientFundsToBuyCarSlotPopup();
                }
            }

            // Analytics are only recorded for the buy path, whatever popup was chosen.
            AnalyticsManager.OnCarPurchaseStart(selectedItem.ModelData.Class,
                                                selectedItem.CarVariantID,
                                                selectedItem.Rarity,
                                                selectedItem.Value.Hard.ToString(),
                                                canAffordCar ? "True" : "False");
        }
    }

    /// <summary>
    /// Shows a Confirmation box for the players to confirm their purchase and also confirm
    /// that the player has enough of slots to own a new car
    /// </summary>
    private void ShowPurchaseConfirmationPopup(int purchaseCost, float expiryTime)
    {
        // Cancel is button 0 and buy is button 1, the index ChangeButtonsOnExpiry locks when the
        // car expires.
        string carName = SelectedCarSlot.CarData.Item.FullName;
        var settings = new DialogBoxSettings()
        {
            DisableAutoTranslate = true,
            Title = Language.Get("TEXT_DEALER_SCREEN_DIALOG_PURCHASE_TITLE"),
            Text = Language.Format("TEXT_DEALER_SCREEN_DIALOG_PURCHASE_TEXT", carName),
            OptionToTriggerOnBackButton = 0,
            PrefabName = "DialogBox_Blank",
            UntranslatedAnalyticsText = "TEXT_DEALER_SCREEN_DIALOG_PURCHASE_TEXT"
        };
        settings.AddButton("TEXT_CANCEL", delegate ()
        {
            AudioManager.PlaySfx(SFX.UI.Back);
        });

        // Buy disables the screen buttons before sending, and the request itself is refused if
        // another is in flight.
        settings.AddButton("TEXT_BUY", purchaseCost, Currency.eType.Gold, delegate ()
        {
            DisablePurchaseButtons();
            AudioManager.PlaySfx(SFX.UI.Purchase);
            DealershipRequest(eMessageType.purchase, null);
        });

        DialogBox dialog = ShowDialogBox(settings);
        ChangeButtonsOnExpiry(dialog, expiryTime, 1);
    }

    private void ShowReserveConfirmationPopup(int reserveCost, float expiryTime)
    {
        // Same layout as the purchase popup, with a reserve request on button 1.
        string carName = SelectedCarSlot.CarData.Item.FullName;

        var settings = new DialogBoxSettings()
        {
            DisableAutoTranslate = true,
            Title = Language.Get("TEXT_DEALER_SCREEN_DIALOG_RESERVE_TITLE"),
            Text = Language.Format("TEXT_DEALER_SCREEN_DIALOG_RESERVE_TEXT", carName),
            OptionToTriggerOnBackButton = 0,
            PrefabName = "DialogBox_Blank",
            UntranslatedAnalyticsText = "TEXT_DEALER_SCREEN_DIALOG_RESERVE_TEXT"
        };
        settings.AddButton("TEXT_CANCEL", delegate ()
        {
            AudioManager.PlaySfx(SFX.UI.Back);
        });

        settings.AddButton("TEXT_DEALER_SCREEN_DIALOG_RESERVE_OPTION", reserveCost, Currency.eType.Gold, delegate ()
        {
            DisablePurchaseButtons();
            AudioManager.PlaySfx(SFX.UI.Select);
            DealershipRequest(eMessageType.reserve, null);
        });

        DialogBox dialog = ShowDialogBox(settings);
        ChangeButtonsOnExpiry(dialog, expiryTime, 1);
    }

    private void ShowCarSlotRequiredToPurchasePopup(int purchaseCost, float expiryTime)
    {
        string carName = SelectedCarSlot.CarData.Item.FullName;
        // Slot cost is recomputed here, so the button charges price plus slot: a 500 gold car with
        // a 100 gold slot shows 600.
        int carSlotCost = SingletonBehaviour<SlotCostManager>.Instance.GetCostOfSlot(ProfileManager.PlayerProfile.OwnedCarSlots + 1);
        int totalCost = purchaseCost + carSlotCost;

        var settings = new DialogBoxSettings()
        {
            DisableAutoTranslate = true,
            Title = Language.Get("TEXT_DEALER_SCREEN_DIALOG_CAR_SLOT_REQUIRED_TITLE"),
            Text = Language.Format("TEXT_DEALER_SCREEN_DIALOG_CAR_SLOT_REQUIRED_TO_BUY_TEXT", carName),
            OptionToTriggerOnBackButton = 0,
            PrefabName = "DialogBox_Blank_Untranslated",
            UntranslatedAnalyticsText = "TEXT_DEALER_SCREEN_DIALOG_CAR_SLOT_REQUIRED_TO_BUY_TEXT"
        };

        // These popups use the untranslated prefab and pass labels already translated with
        // Language.Get.
        settings.AddButton(Language.Get("TEXT_CANCEL"), delegate ()
        {
            AudioManager.PlaySfx(SFX.UI.Back);
        });

        settings.AddButton(Language.Get("TEXT_YES"), totalCost, Currency.eType.Gold, delegate ()
        {
            DisablePurchaseButtons();
            AudioManager.PlaySfx(SFX.UI.Purchase);
            DealershipRequest(eMessageType.purchase, null);
        });

        DialogBox dialog = ShowDialogBox(settings);
        ChangeButtonsOnExpiry(dialog, expiryTime, 1);
        
    }

    private void ShowCarSlotRequiredForReservationPopup(int reserveCost, float expiryTime)
    {
        // Button 1 shows reserve cost plus the next slot's cost and sends a reserve request.
        string carName = SelectedCarSlot.CarData.Item.FullName;
        int carSlotCost = SingletonBehaviour<SlotCostManager>.Instance.GetCostOfSlot(ProfileManager.PlayerProfile.OwnedCarSlots + 1);
        int totalCost = reserveCost + carSlotCost;
        var settings = new DialogBoxSettings()
        {
            DisableAutoTranslate = true,
            Title = Language.Get("TEXT_DEALER_SCREEN_DIALOG_CAR_SLOT_REQUIRED_TITLE"),
            Text = Language.Format("TEXT_DEALER_SCREEN_DIALOG_CAR_SLOT_REQUIRED_TO_RESERVE_TEXT", carName),
            OptionToTriggerOnBackButton = 0,
            PrefabName = "DialogBox_Blank_Untranslated",
            UntranslatedAnalyticsText = "TEXT_DEALER_SCREEN_DIALOG_CAR_SLOT_REQUIRED_TO_RESERVE_TEXT"
        };

        settings.AddButton(Language.Get("TEXT_CANCEL"), delegate ()
        {
            AudioManager.PlaySfx(SFX.UI.Back);
        });

        settings.AddButton(Language.Get("TEXT_YES"), totalCost, Currency.eType.Gold, delegate ()
        {
            DisablePurchaseButtons();
            AudioManager.PlaySfx(SFX.UI.Select);
            DealershipRequest(eMessageType.reserve, null);
        });

        DialogBox dialog = ShowDialogBox(settings);
        ChangeButtonsOnExpiry(dialog, expiryTime, 1);
        
    }

    private void ShowOfferReservationPopup(int reserveCost, float expiryTime)
    {
        // Shown when the car cannot be bought but can be reserved with a free slot; the offer
        // button sends a reserve request.
        string carName = SelectedCarSlot.CarData.Item.FullName;
        var settings = new DialogBoxSettings()
        {
            DisableAutoTranslate = true,
            Title = Language.Get("TEXT_INSUFFICIENT_FUNDS"),
            Text = Language.Format("TEXT_DEALER_SCREEN_DIALOG_CAN_ONLY_RESERVE", carName),
            OptionToTriggerOnBackButton = 0,
            PrefabName = "DialogBox_Blank_Untranslated",
            UntranslatedAnalyticsText = "TEXT_DEALER_SCREEN_DIALOG_CAN_ONLY_RESERVE"
        };

        settings.AddButton(Language.Get("TEXT_CANCEL"), delegate ()
        {
            AudioManager.PlaySfx(SFX.UI.Back);
        });

        // The reserve price is formatted into the button label as well as passed as its cost.
        string reserveOptionString = Language.Format("TEXT_DEALER_SCREEN_DIALOG_RESERVE_OPTION_WITH_PRICE", reserveCost);
        settings.AddButton(reserveOptionString, reserveCost, Currency.eType.Gold, delegate ()
        {
            DisablePurchaseButtons();
            AudioManager.PlaySfx(SFX.UI.Select);
            DealershipRequest(eMessageType.reserve, null);
        });

        DialogBox dialog = ShowDialogBox(settings);
        ChangeButtonsOnExpiry(dialog, expiryTime, 1);
    }

    private void ShowOfferCarSlotAndReservationPopup(int reserveCost, float expiryTime)
    {
        // Shown when reserving needs a new car slot too; the button total is reserve cost plus
        // slot cost.
        string carName = SelectedCarSlot.CarData.Item.FullName;
        int carSlotCost = SingletonBehaviour<SlotCostManager>.Instance.GetCostOfSlot(ProfileManager.PlayerProfile.OwnedCarSlots + 1);
        int totalCost = reserveCost + carSlotCost;
        var settings = new DialogBoxSettings()
        {
            DisableAutoTranslate = true,
            Title = Language.Get("TEXT_DEALER_SCREEN_DIALOG_CAR_SLOT_REQUIRED_TITLE"),
            Text = Language.Format("TEXT_DEALER_SCREEN_DIALOG_CAR_SLOT_REQUIRED_CAN_ONLY_RESERVE", carName),
            OptionToTriggerOnBackButton = 0,
            PrefabName = "DialogBox_Blank_Untranslated",
            UntranslatedAnalyticsText = "TEXT_DEALER_SCREEN_DIALOG_CAR_SLOT_REQUIRED_CAN_ONLY_RESERVE"
        };

        settings.AddButton(Language.Get("TEXT_CANCEL"), delegate ()
        {
            AudioManager.PlaySfx(SFX.UI.Back);
        });

        settings.AddButton(Language.Get("TEXT_YES"), totalCost, Currency.eType.Gold, delegate ()
        {
            DisablePurchaseButtons();
            AudioManager.PlaySfx(SFX.UI.Select);
            DealershipRequest(eMessageType.reserve, null);
        });

        DialogBox dialog = ShowDialogBox(settings);
        ChangeButtonsOnExpiry(dialog, expiryTime, 1);
    }

    private void ShowInsufficientFundsToBuyCarSlotPopup()
    {
        // Has no timed button. The second button opens the car list screen.
        var settings = new DialogBoxSettings()
        {
            DisableAutoTranslate = true,
            Title = Language.Get("TEXT_DEALER_SCREEN_DIALOG_CAR_SLOT_REQUIRED_TITLE"),
            Text = Language.Get("TEXT_DEALER_SCREEN_DIALOG_CAR_SLOT_REQUIRED_BUT_UNAFFORDABLE_TEXT"),
            OptionToTriggerOnBackButton = 0,
            PrefabName = "DialogBox_Blank",
            UntranslatedAnalyticsText = "TEXT_DEALER_SCREEN_DIALOG_CAR_SLOT_REQUIRED_BUT_UNAFFORDABLE_TEXT"
        };
        settings.AddButton("TEXT_CANCEL", delegate ()
        {
            AudioManager.PlaySfx(SFX.UI.Back);
        });

        settings.AddButton("TEXT_HUB_SCREEN_MENU_CARS", delegate ()
        {
            AudioManager.PlaySfx(SFX.UI.Select);
            // Opens the car list, removes this screen, then returns the CarCreator to hub mode.
            ScreenManager.NewScreen<MyCarsScreen>();
            ScreenManager.RemoveScreen(this);
            CarCreatorToHubMode();
        });

        ShowDialogBox(settings);
    }
    #endregion // Dialogs

    #region Buttons and Timers
    private void ShowInsufficientFundsToPurchasePopup()
    {
        // Both insufficient-funds variants go through ShowInsufficientFundsPopup with its first
        // argument true and differ only in the message key.
        ShowInsufficientFundsPopup(true, "TEXT_BETA_DEALER_SCREEN_DIALOG_INSUFFICIENT_FUNDS_TO_BUY_TEXT");
    }

    private void ShowInsufficientFundsToReservePopup()
    {
        ShowInsufficientFundsPopup(true, "TEXT_BETA_DEALER_SCREEN_DIALOG_INSUFFICIENT_FUNDS_TO_RESERVE_TEXT");
    }

    /// <summary>
    /// With a non-zero expiry time, starts a timer that locks the listed buttons when the car
    /// expires. A click on any active button stops that timer, so a choice made in time leaves the
    /// dialog untouched.
    /// </summary>
    private void ChangeButtonsOnExpiry(DialogBox dialog, float expiryTime, params int[] buttons)
    {
        if (expiryTime == 0)
        {
            return;
        }

        Coroutine coroutine = StartCoroutine(ChangeButtonsCoroutine(dialog, expiryTime, buttons));
        foreach (Button button in dialog.ActiveButtons)
        {
            button.onClick.AddListener(() => StopCoroutine(coroutine));
        }
    }

    /// <summary>
    /// After expiryTime seconds, each listed button gets the timer-over label, loses its currency
    /// lozenge, becomes non-interactable and drops its click listeners.
    /// </summary>
    private IEnumerator ChangeButtonsCoroutine(DialogBox dialog, float expiryTime, params int[] buttons)
    {
        yield return new WaitForSeconds(expiryTime);
        foreach (var button in buttons)
        {
            dialog.ActiveButtons[button].GetComponentInChildren<Text>().text = "TEXT_TIMER_OVER";
            dialog.ActiveButtons[button].GetComponentInChildren<CurrencyLozenge>().gameObject.SetActive(false);
            dialog.ActiveButtons[button].interactable = false;
            dialog.ActiveButtons[button].onClick.RemoveAllListeners();
        }
    }
    #endregion // Buttons and Timers

    #region Commands
    /// <summary>
    /// We are allowing the user to do the screen by enabling the purchase button
    /// </summary>
    private void EnablePurchaseButtons()
    {
        // Either button may be null depending on the active nav panel.
        if (ReserveButton != null)
            ReserveButton.interactable = true;

        if (PurchaseButton != null)
            PurchaseButton.interactable = true;
    }

    /// <summary>
    /// Need to disable the purchase button to avoid confusing the user
    /// when they trying to create a request for new car
    /// </summary>
    private void DisablePurchaseButtons()
    {
        if (PurchaseButton != null)
            PurchaseButton.interactable = false;
        if (ReserveButton != null)
            ReserveButton.interactable = false;
    }



    /// <summary>
    /// [METHOD]
    ///     > Sends a LogEventRequest to the Cloud Code regarding the dealership
    ///         > EventKey: The dealership handler script
    ///         > EventAttributes: Holds which slots the request is for and the request type (purchase || reserve || replace)
    /// </summary>
    /// <param name="messageType">Type of message you are sending to the server (purchase || reserve || replace)</param>
    /// <param name="slots">Slots the request is for; the selected slot when null</param>
    private void DealershipRequest(eMessageType messageType, List<CarDealerCarSlot> slots)
    {
        // A request already in flight makes this one a no-op; callers that pass lists do not mark
        // slots until past this check.
        if (ProcessingAction)
        { 
            return;
        }

        if (slots == null)
        {
            if (SelectedCarSlot == null)
            {
                Error("Bailing DealershipRequest:{0} as SelectedCarSlot is null", messageType);
                return;
            }
            slots = new List<CarDealerCarSlot>() { SelectedCarSlot };
        }
        
        List<int> slotIndexes = new List<int>();
        for (int i = 0 ; i < slots.Count ; ++i)
        {
            // The server is sent each slot's ServerSlotIndex, not its display position.
            slotIndexes.Add(slots[i].CarData.ServerSlotIndex);
            AwaitingReplacementCarSlots.Add(slots[i]);
            StartCoroutine(DeferredReplaceInDealerList(slots[i]));
        }

        // Event key of the server-side handler; the slot indices and the message type name travel
        // as its attributes.
        string API = "DealershipHandler_v0170";
        Info("Requesting [{0}:{1}] for {2}: {3}", 
             API, 
             messageType, 
             slots.Count.Item("slot"),
             slotIndexes.Map(number => number.ToString()).Join(", "));

        // Set before sending so UI actions and selection changes are blocked until the response
        // arrives.
        ProcessingAction = true;

        new LogEventRequest()
            .SetEventKey(API)
            .SetEventAttribute("slotIndexes", slotIndexes)
            .SetEventAttribute("messageType", messageType.ToString())
            .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Dealer_Handler)
            .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Dealer_Handler)
            .LogResponse(LogTopic, 
                delegate (LogEventResponse response)
                {
                    // Cleared first so any outcome, including an error, unblocks the screen.
                    ProcessingAction = false;

                    // Purchase and reserve responses carry new balances; replace responses are not
                    // passed to UpdateBalances.
                    if (messageType != eMessageType.replace)
                    {
                        CurrencyManager.UpdateBalances(response);
                    }

                    // On error, only the buy button is turned back on, and only while the screen
                    // still exists.
                    if (response.HasErrors)
                    {
                        if (IsDestroyed)
                            return;

                        if (PurchaseButton != null)
                            PurchaseButton.interactable = true;

                        return;
                    }

                    GSData data = response.ScriptData;
                    if (data == null)
                    {
                        Error("response.ScriptData is null but it shouldn't be, there is probably a problem with the server-side script");
                        return;
                    }

                    // Profile and cached dealer state are updated even if the screen was destroyed
                    // while waiting; only the UI update below needs the screen.
                    List<DealerSlot> replacementList = UpdateGlobalState(messageType, data);

                    if (IsDestroyed)
                        return;

                    UpdateScreen(messageType, data, replacementList, slots);
                }
            );
    }
    #endregion // Commands

    #region Update Global Data
    /// <summary>
    /// Once we have sent and completed a DealershipRequest and get a response from the _Server
    /// then we store the new data on the PlayerProfile object. 
    /// </summary>
    /// <param name="data">GSData returned from the _Server</param>
    private List<DealerSlot> UpdateGlobalState(eMessageType messageType, GSData data)
    {
        int? slots = data.GetInt("slots");
        if (slots.HasValue)
        {
            ProfileManager.PlayerProfile.OwnedCarSlots = slots.Value;
        }

        ProfileManager.UpdateOwnedCar(data);

        int? activeIndex = data.GetInt("carActiveIndex");
        if (activeIndex.HasValue && messageType == eMessageType.purchase)
        {
            PlayerProfile profile = ProfileManager.PlayerProfile;
            profile.SetActiveCarIndex(activeIndex.Value);

            if (profile.LastIAPData != null)
            {
                // The stored IAP price string is sent as the locale value, with "unknown" when it
                // is empty.
                string locale = !String.IsNullOrEmpty(profile.LastIAPData.Price) ? profile.LastIAPData.Price : "unknown";
                AnalyticsManager.OnCarPurchaseAfterIAP(SelectedCarSlot.CarData, locale, profile.LastIAPData.CurrencyReceived);
                profile.LastIAPData = null;
                profile.Save();
            }
        }

        // Returns an empty list when the response has no replacementCars entry.
        List<DealerSlot> replacementList = new List<DealerSlot>();

        List<GSData> cars = data.GetGSDataList("replacementCars");
        if (cars != null)
        {
            replacementList = cars.ToObjectList<DealerSlot>();
            CarDealerManager.ReplaceCachedCars(AwaitingReplacementCarSlots, replacementList);
        }

        return replacementList;
    }
    #endregion // Update Global Data

    #region Update Screen
    /// <summary>
    /// Update the DealerScreen UI 
    /// </summary>
    private void UpdateScreen(eMessageType messageType, GSData data, List<DealerSlot> replacementList, List<CarDealerCarSlot> slots)
    {
        if (data.ContainsKey("playerCars") && 
            messageType == eMessageType.purchase &&
            !CarDealerManager.InFTUEAndNotChosenCar)
        {
            // Force reload the car as ownership will have updated
            // No need to do this for the FTUE because we will load the next scene
            bool persist = true;
            // The player slot is reloaded with the bought variant, kept hidden and handed to the
            // CarCreator; the FTUE path skips this.
            CoroutineHelper.StartCoroutine(CarLoader.LoadCoroutine(CarLoader.eSlot.Player, 
                                                                   CarCreator.DealerCarVariant, 
                                                                   persist, 
                                                                   loadedCar => 
                                                                   {
                                                                       if (loadedCar != null)
                                                                       {
                                                                           loadedCar.SetActive(false);
                                                                           CarCreator.SetupCar(loadedCar);
                                                                       }
                                                                   }));
        }

        // Check for new Achievement catergories/awards
        if (data.ContainsKey("achievements"))
        {
            ProfileManager.UpdateAchievements(data);
        }

        // During the FTUE choice, the response ends here and the FTUE coroutine takes over.
        if (CarDealerManager.InFTUEAndNotChosenCar)
        {
            FTUE_PurchasedCar();
            return;
        }
        
        if (data.ContainsKey("replacementCars"))
        {
            // Each replacement is paired with the first awaiting slot that has the same
            // ServerSlotIndex; unmatched replacements are ignored.
            for (int replacementIndex = 0; replacementIndex < replacementList.Count; ++replacementIndex)
            {
                for (int ownedIndex = 0; ownedIndex < AwaitingReplacementCarSlots.Count; ++ownedIndex)
                {
                    if (AwaitingReplacementCarSlots[ownedIndex].CarData.ServerSlotIndex == replacementList[replacementIndex].SlotIndex)
                    {
                        StartCoroutine(UpdateCarSlot(AwaitingReplacementCarSlots[ownedIndex], replacementList[replacementIndex]));
                        break;
                    }
                }
            }
        }

        // Sold slots are caught by Update, which keeps their buttons disabled while the buy button
        // shows the purchased or reserved text.
        if (messageType == eMessageType.purchase ||
            messageType == eMessageType.reserve)
        {
            foreach (CarDealerCarSlot slot in slots)
            {
                slot.Sold = true;
            }
            string buttonText = messageType == eMessageType.purchase ? "TEXT_DEALER_SCREEN_PURCHASED" : "TEXT_DEALER_SCREEN_RESERVED";
            PurchaseButton.SetText(Language.Get(buttonText).ToUpper());
        }

        if (messageType == eMessageType.purchase)
        {
            CarInventoryItem selectedItem = SelectedCarSlot.CarData.Item;
            AnalyticsManager.OnCarPurchaseComplete(selectedItem.ModelData.Class,
                                                   selectedItem.CarVariantID,
                                                   selectedItem.Rarity, 
                                                   selectedItem.Value.Hard.ToString());
        }
        else if (messageType == eMessageType.reserve)
        {
            CarInventoryItem selectedItem = SelectedCarSlot.CarData.Item;
            AnalyticsManager.OnCarPurchaseReserve(selectedItem.ModelData.Class,
                                                   selectedItem.CarVariantID,
                                                   selectedItem.Rarity,
                                                   selectedItem.Value.Hard.ToString());

            // Initialise the car reservation notification when reserving a car

            int carIndex = Mathf.Min(ProfileManager.PlayerProfile.OwnedCars.Count, ProfileManager.PlayerProfile.OwnedCarSlots) - 1;
            Car car = ProfileManager.PlayerProfile.OwnedCars[carIndex];
            NotificationsManager.Get.SetupCarReservationNotifications(car.CarInstance);
        }
    }

    /// <summary>
    /// Builds the new car instance, re-initialises the existing slot in place at its display index
    /// and requests a new snapshot. The snapshot callback clears DeferredReplacement, which lets
    /// DeferredReplaceInDealerList slide the slot back in.
    /// </summary>
    private IEnumerator UpdateCarSlot(CarDealerCarSlot slot, DealerSlot newSlot)
    {
        CarInventoryInstance replacement = new CarInventoryInstance(newSlot.Car);
        replacement.ServerSlotIndex = newSlot.SlotIndex;

        if (slot == null ||
            newSlot == null)
        {
            yield break;
        }

        slot.Initialise(replacement, slot.Index);
        CarPhotoStudio.RequestSnapshot(new Vector2(SnapshotWidth, SnapshotHeight), 
                                        newSlot.Car.CarVariantID, 
                                        CarPhotoStudio.eRenderCameras.MyCarsCameraSetup,
                                        delegate (bool success, Texture2D tex)
                                        {
                                            // The callback can arrive after the screen or slot is
                                            // destroyed, in which case it does nothing.
                                            if (this != null && slot != null)
                                            { 
                                                slot.UpdateCarSnapshot(success, tex);
                                                slot.DeferredReplacement = false;
                                            }
                                        });

        // Keeps this coroutine alive until the snapshot callback has run or the slot is gone.
        while (slot != null && slot.DeferredReplacement)
            yield return null;
    }
    #endregion // Update Screen

    #region FTUE
    /// <summary>
    /// Applies the purchase button glow once during the FTUE choice, hides the car-list highlight
    /// and the news ticker, disables the back button and hands the purchase button to the
    /// automated-click helper.
    /// </summary>
    private void FTUE_ReadyToPurchaseCar()
    {
        if (CarDealerManager.InFTUEAndNotChosenCar && !FTUEPlayerBrowsingCars)
        {
            // The FTUE Manager has highlight the car slot info
            ScreenManager.MakeAreaGlow(PurchaseButton);
            FTUEPlayerBrowsingCars = true;
        }
        ShowCarListInfo(false);
        SingletonBehaviour<NewsTickerManager>.Instance.NewsTicker.gameObject.SetActive(false);
        EnableBackButton(false);

        if (PurchaseButton != null)
        {
            Testdroid.ClickWhenPossible(PurchaseButton);
        }
    }

    private void FTUE_PurchasedCar()
    {
        CoroutineHelper.StartCoroutine(FTUE_PurchasedCarCoroutine());
    }

    /// <summary>
    /// Sets the chosen-car flag, clears the dealership and forces a dealer refresh. When the
    /// CarCreator exists, it waits for the Player slot load and any pending CarCreator load, copies
    /// the CarCreator's rotation onto the car and logs the choice. It then removes this screen.
    /// </summary>
    private IEnumerator FTUE_PurchasedCarCoroutine()
    {
        // Started through CoroutineHelper, so the wait below can span removal of this screen.
        Ftue.SetFlag(eOnboardingFlag.ChosenCar);

        FTUEServerCommands.ClearDealership();
        // Refresh the inventory after we have cleared it (this is in tutorial-landing on the server).
        CarDealerManager.ForceRefreshOfDealerList();

        if (CarCreator != null && CarCreator.gameObject != null)
        {
            var slot = CarLoader.eSlot.Player;
            // The rest of the FTUE needs to use this car, so wait for it to
            // load, and grab its rotation.
            while (CarLoader.GetCarLoading(slot) || CarCreator.PendingLoad)
            {
                yield return null;
            }

            GameObject car = CarLoader.GetCar(slot);
            if (car != null)
            {
                car.transform.rotation = CarCreator.CarTransform.rotation;
            }
            else
            {
                Error("Eh? FTUE car hasn't loaded");
            }

            AnalyticsManager.OnFTUECarChosen(CarCreator.DealerCarVariant);
        }

        UI_RemoveThisScreen();
    }

    /// <summary>
    /// The back button is disabled at once; the car-list highlight waits for loading to finish.
    /// </summary>
    private IEnumerator ShowChooseCarDialog()
    {
        EnableBackButton(false);
        while (!LoadedAllSnapshots)
        {
            yield return null;
        }
        ShowCarListInfo(true);
    }

    /// <summary>
    /// Rebuilds the layout first so the highlight, when shown, targets the right panel at its final
    /// size. It then toggles the highlight only when the requested state differs from the current
    /// one.
    /// </summary>
    private void ShowCarListInfo(bool show)
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(RightPanel.parent as RectTransform);
        if (show == FTUEShowingCarListInfo)
            return;

        if (show == true)
        {
            // Exclude the gold granted for logging in with Facebook from the amount shown
            long goldFromRealMoney = ProfileManager.PlayerProfile.CurrentPremium;
            if (!string.IsNullOrEmpty(HutchSocial.Get.FBLocalUserID))
            {
                goldFromRealMoney -= SocialManager.Get.FacebookLoginGrantGold;
            }

            ScreenManager.ScreenBlanker.HighlightObject(new ObjectHighlight.Data()
            {
                Target = RightPanel.gameObject,
                Text = "TEXT_FTUE_DEALER_CARLIST",
                TextArgs = new[] { Currency.Hard(goldFromRealMoney) },
                BoxType = MessageBoxType.Mentor
            });

            // After 1.5 seconds the current slot is reselected, which during the FTUE triggers the
            // purchase prompt.
            Testdroid.DeferredAction(1.5f, delegate () {
                NewCarSelected(SelectedCarSlot);
            });
        }
        else
        {
            ScreenManager.UnHighlightObject();
        }
        FTUEShowingCarListInfo = show;
    }
        
    private void EnableBackButton(bool enable)
    {
        // Both the screen's flag and the live navbar are updated, so the state holds across navbar
        // refreshes.
        NavbarHasBackButton = enable;
        NavbarManager.Navbar.SetBackButtonEnabled(enable);
    }
    #endregion // FTUE

    #region NavPanelButtons
    /// <summary>
    /// Panel 0 holds reserve at button 0 and buy at button 1; both start disabled until Update
    /// enables them.
    /// </summary>
    private void ShowBuyAndReserveButtons()
    {
        SetNavPanel(0);
        ReserveButton = CurrentNavPanel.NavPanelButtons[0];
        ReserveButton.interactable = false;
        PurchaseButton = CurrentNavPanel.NavPanelButtons[1];
        PurchaseButton.interactable = false;
    }

    /// <summary>
    /// Uses the same panel as buy-and-reserve but hides the reserve button, so ReserveButton is
    /// null.
    /// </summary>
    private void ShowBuyButtonOnly()
    {
        SetNavPanel(0);
        CurrentNavPanel.NavPanelButtons[0].gameObject.SetActive(false);
        ReserveButton = null;
        PurchaseButton = CurrentNavPanel.NavPanelButtons[1];
        PurchaseButton.interactable = false;
    }

    private void ShowComingSoon()
    {
        // Panel 1 has no purchase controls, so both references are cleared.
        SetNavPanel(1);
        ReserveButton = null;
        PurchaseButton = null;
    }
    #endregion // NavPanelButtons

    #region Ye Olde Send Stuff

    #region Debug Panel
    [DebugPanelManualGUI(null)]
    static void RenderDebugPanel()
    {
        var screens = ScreenManager.ScreensOnStack<DealerScreen>();
        DealerScreen firstScreen = null;
        if (screens != null && screens.Count > 0) firstScreen = screens[0];

        if (GUILayout.Button("Clear Dealership", GUILayout.Width(300)))
        {
            CarDealerManager.ForceRefreshOfDealerList();
            FTUEServerCommands.ClearDealership(
                () => { if (firstScreen != null) firstScreen.DebugOnlyForceUpdate(); }
            );
        }
        if (GUILayout.Button("Force Server Query", GUILayout.Width(300)))
        {
            CarDealerManager.ForceRefreshOfDealerList();
            if (firstScreen != null)
            {
                firstScreen.DebugOnlyForceUpdate();
            }
        }

        if (firstScreen != null) firstScreen.RenderDebugList();

    }

    /// <summary>
    /// Only sets the flag; the refetch happens in Update.
    /// </summary>
    public void DebugOnlyForceUpdate()
    {
        ForceCarDealerUpdate = true;
    }

    /// <summary>
    /// Lists every built slot with its server index, variant, model, class and rarity.
    /// </summary>
    public void RenderDebugList()
    {
        var slots = DealerCarSlots;
        int count = slots.Count;

        GUILayout.Label("We have {0}:".Args(count.Item("slot")));
        for (int i = 0; i < count; ++i)
        {
            CarInventoryItem item = slots[i].CarData.Item;
            string variantId = item.CarVariantID;
            string carClass = item.ModelData.Class;
            string rarity = item.Rarity;
            string carName = item.Model;
            int serverSlotIndex = slots[i].CarData.ServerSlotIndex;

            DebuggableClassRenderer.RenderObject(slots[i], "Slot {0} - {1} Model: {2}, Class {3}, {4}", 
                serverSlotIndex, variantId, carName, carClass, rarity);
        }
    }
    #endregion // Debug Panel

    #region Log gack
    /// <summary>
    /// Info messages are dropped; only warnings and errors reach the log under LogTopic.
    /// </summary>
    private void Info(string format, params object[] args)
    {
    }

    private void Warn(string format, params object[] args)
    {
        Debug.LogWarning(LogTopic, format, args);
    }

    private void Error(string format, params object[] args)
    {
        Debug.LogError(LogTopic, format, args);
    }
    #endregion // Log gack

    #endregion // Ye Olde Send Stuff

    /// <summary>
    /// The member name is sent as the request's messageType attribute through ToString.
    /// </summary>
    private enum eMessageType
    {
        purchase,
        reserve,
        replace,
    }


}
