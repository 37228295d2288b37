/*
 * Builds and runs a scrolling grid of the player's car slots, cloned from one hidden template.
 * Each slot is an owned car (normal, deposit or ghost), an unused slot, the single purchasable
 * slot or a blueprint. SynchroniseAndRefreshScreen fetches slot and blueprint costs, then
 * PopulateCarGrid rebuilds the slot lists, and ApplyFilter, ApplySort and InitSellButton set
 * visibility, sibling order and sell-mode buttons. UI_ handlers and keyboard shortcuts drive
 * filters, sort, sell mode, purchases, sales and deposit payments. Server calls carry the client's
 * expected price, and a "newPrice" reply opens a price-changed dialog instead. Update keeps
 * snapshots loaded only for slots that overlap the screen horizontally.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MyCarsScreen : UIScreen
{
	/// <summary>
	/// Static so it outlives this screen instance. UI_GoToDealer stores the scrollbar value here
	/// before the screen is removed, and the next instance's SynchroniseAndRefreshScreen animates
	/// back to it and resets it to 0. Because 0 means "nothing to restore", a saved position of
	/// exactly 0 is never animated.
	/// </summary>
	private static float InitialScrollBarPos;
	
	/// <summary>
	/// Reused buffer for RectTransform.GetWorldCorners in IsOnScreen, which fills it bottom-left,
	/// top-left, top-right, bottom-right. Only indices 0 and 2 are read.
	/// </summary>
	private Vector3[] RectCorners = new Vector3[4];
	/// <summary>
	/// Pending visibility changes by variant ID, filled by UI_ToggleHideBlueprint. Toggling the
	/// same blueprint twice removes its ID again, so these lists hold only net changes. They are
	/// sent when focus is lost and cleared only after a response without errors.
	/// </summary>
	private List<string> BlueprintsToHide = new List<string>();
	private List<string> BlueprintsToShow = new List<string>();

	/// <summary>
	/// Only one filter is active at a time. None shows every slot, Event keeps slots eligible for
	/// the current race event, and Blueprint keeps only blueprint slots.
	/// </summary>
	public enum FilterType
	{
		None,
		ClassS,
		ClassA,
		ClassB,
		ClassC,
		Event,
		Blueprint,
	}

	/// <summary>
	/// UI_SwitchSort steps through these values with EnumUtils.NextValue, so their order is the
	/// order the sort button cycles through.
	/// </summary>
	private enum SortType
	{
		IndexAscending,
		IndexDescending,
		NameAscending,
		NameDescending,
	}

	/// <summary>
	/// Normal draws the normal sprite at full alpha, Dimmed draws it at half alpha, and Selected
	/// draws the selected sprite at full alpha. See SetButtonState.
	/// </summary>
	private enum ButtonState
	{
		Normal,
		Dimmed,
		Selected,
	}

	/// <summary>
	/// Its children are laid out by sibling order, which SortGrid rewrites. Its initial cell size
	/// is captured in Awake as the snapshot size.
	/// </summary>
	[SerializeField]
	private GridLayoutGroup CarGrid;
	/// <summary>
	/// Deactivated in Awake, so clones made by AddSlot start inactive until PopulateCarGrid
	/// activates them.
	/// </summary>
	[SerializeField]
	private GameObject CarSlotTemplate;

	[SerializeField]
	[KeyboardShortcut(KeyCode.Alpha1)]
	private Button ClassSFilterButton;
	
	[SerializeField]
	[KeyboardShortcut(KeyCode.Alpha2)]
	private Button ClassAFilterButton;

	[KeyboardShortcut(KeyCode.Alpha3)]
	[SerializeField]
	private Button ClassBFilterButton;
	
	[SerializeField]
	[KeyboardShortcut(KeyCode.Alpha4)]
	private Button ClassCFilterButton;
	
	[SerializeField]
	[KeyboardShortcut(KeyCode.Alpha5)]
	private Button EligibleCarsFilterButton;
	
	[SerializeField]
	[KeyboardShortcut(KeyCode.Alpha6)]
	private Button BlueprintFilterButton;
	
	[SerializeField]
	[KeyboardShortcut(KeyCode.Alpha7)]
	private Button SortButton;

	[SerializeField]
	private Text SortButtonText;
	
	[SerializeField]
	private Button SellButton;

	/// <summary>
	/// Written by SetSprite to the button image and to its highlighted and disabled states.
	/// </summary>
	[SerializeField]
	private Sprite NormalButtonSprite;
	
	[SerializeField]
	private Sprite SelectedButtonSprite;

	/// <summary>
	/// Switched between the On and Off sprites by UI_ToggleHiddenBlueprints to show whether hidden
	/// blueprints are listed.
	/// </summary>
	[SerializeField]
	private UnityEngine.UI.Image HiddenBlueprintsIcon;

	[SerializeField]
	private Sprite HiddenBlueprintsOnSprite;

	[SerializeField]
	private Sprite HiddenBlueprintsOffSprite;

	[SerializeField]
	private Scrollbar Scrollbar;
	
	/// <summary>
	/// Copied into Filter in Start, so it must be set before Start runs to affect the first build
	/// of the grid.
	/// </summary>
	public FilterType InitialFilter;
    
	/// <summary>
	/// Counts the slots created since the last PopulateCarGrid reset. AddSlot uses it to stagger
	/// the fade-in delays.
	/// </summary>
	private int SlotCount;
	/// <summary>
	/// AllCarSlots holds every slot in creation order (cars, empty slots, purchasable, blueprints)
	/// and is what the filters walk. The other lists are sorted separately and give SortGrid its
	/// order. All of them stay null until the first PopulateCarGrid.
	/// </summary>
	private List<MyCarsCarSlot> AllCarSlots;
	private List<MyCarsCarSlot> OccupiedCarSlots;
	private List<MyCarsCarSlot> BlueprintSlots;
	private List<MyCarsCarSlot> EmptyCarSlots;
    /// <summary>
    /// Null whenever PopulateCarGrid decides not to show a purchasable slot.
    /// </summary>
    private MyCarsCarSlot PurchasableCarSlot;
	private PlayerProfile Profile;
	private int LastActiveCarIndex;
    /// <summary>
    /// Captured from the grid's cell size in Awake and passed to the snapshot cache check and
    /// snapshot load as the target size.
    /// </summary>
    private float BaseCellWidth;
	private float BaseCellHeight;
	private Vector2 FinalCellSize;
    private float LastCarGridHeight;
    /// <summary>
    /// Active filter and sort. Both persist across grid rebuilds and are reapplied at the end of
    /// PopulateCarGrid.
    /// </summary>
    private FilterType Filter;
    private SortType Sort;
    /// <summary>
    /// When true, blueprints flagged hidden are still shown by FilterByBlueprintSlots.
    /// </summary>
    private bool ShowHiddenBlueprints;
    /// <summary>
    /// Reset to false by InitSellButton on every grid rebuild, so any rebuild leaves sell mode.
    /// </summary>
    private bool InSellMode;
    /// <summary>
    /// The slot whose dialog was opened last. The confirm handlers read it after the dialog closes,
    /// so the matching Show method must have run first.
    /// </summary>
    private MyCarsCarSlot CarSlotInContext;
    /// <summary>
    /// Set while a sell request is pending. UI_ShowSellDialog refuses to open another sell dialog
    /// until the response clears it.
    /// </summary>
    private bool RequestInProgress;
    /// <summary>
    /// Re-entrancy guard for SynchroniseAndRefreshScreen. The guard matters because
    /// LoadAndUnloadCarSnapshots can start the coroutine on every frame in which a deposit timer
    /// has finished.
    /// </summary>
    private bool SynchronisationAndRefreshInProgress;
    /// <summary>
    /// Makes only the first Focused(true) on this instance trigger a refresh.
    /// </summary>
    private bool WasFocused;
	
    #region Public Properties:

    /// <summary>
    /// Formats the cost of the slot after those already owned. For example, with 5 owned slots it
    /// asks SlotCostManager for the cost of slot 6 and formats it as hard currency.
    /// </summary>
    public string NextSlotCostString
    {
        get { return Currency.Hard(SingletonBehaviour<SlotCostManager>.Instance.GetCostOfSlot(Profile.OwnedCarSlots + 1)); }
    }

    public string NewSlotCostString
    {
        get;
        private set;
    }

    /// <summary>
    /// CarToSell and CarSellValue are filled in UI_ShowSellDialog just before the
    /// SellCarConfirmation dialog opens.
    /// </summary>
    public string CarToSell
    {
        get;
        private set;
    }

    public string CarSellValue
    {
        get;
        private set;
    }

    #endregion

    #region Monobehaviour Callbacks

    /// <summary>
    /// Runs before Start. It caches the profile and hides the template so only activated clones
    /// appear in the grid. The base cell size is read here, before any slots exist.
    /// </summary>
    protected override void Awake()
	{
		base.Awake();

		Profile = ProfileManager.PlayerProfile;
		CarSlotTemplate.SetActive(false);
        BaseCellWidth = CarGrid.cellSize.x;
		BaseCellHeight = CarGrid.cellSize.y;
	}

	protected override void Start()
	{
		base.Start();

		// Set before the refresh coroutine starts, so the first PopulateCarGrid, which ends in
		// ApplyFilter, applies the initial filter.
		Filter = InitialFilter;

		//In theory we only populate the grid when the car list is updated, but because there's a lot going on here with locations,
		//there can be a bit of a time lag between updating the car list and executing the code below, so we just populate
		//the grid every time the screen is shown just to be safe.
		StartCoroutine(SynchroniseAndRefreshScreen());
		
		// Gives the first Scrollbar found in the children the initial UI selection.
		Selectable firstSelectable = GetComponentInChildren<Scrollbar>();
		firstSelectable.Select();
	}

	/// <summary>
	/// Gaining focus triggers a refresh only the first time on this instance. Losing focus flushes
	/// any pending blueprint visibility changes to the server.
	/// </summary>
	public override void Focused(bool nowFocused)
	{
		base.Focused(nowFocused);

		if (nowFocused)
		{
			if (!WasFocused)
			{
				StartCoroutine(SynchroniseAndRefreshScreen());
				WasFocused = true;
			}
		}
		else
		{
			SendToggleBlueprintsRequest();
		}
	}

	/// <summary>
	/// Returns at once when nothing is pending. On an error reply the lists are kept, so the same
	/// changes are sent again the next time focus is lost.
	/// </summary>
	private void SendToggleBlueprintsRequest()
	{
		if (BlueprintsToHide.Count <= 0 && BlueprintsToShow.Count <= 0)
		{
			return;
		}

		// Name of the server event that takes the two ID lists.
		const string AccountRecoveryEndpoint = "PlayerProfileToggleBlueprintVisibility";
		GameSparks.Api.Requests.LogEventRequest request = new GameSparks.Api.Requests.LogEventRequest();
		request.SetEventKey(AccountRecoveryEndpoint);
		request.SetEventAttribute("blueprintsToHide", BlueprintsToHide);
		request.SetEventAttribute("blueprintsToShow", BlueprintsToShow);
		request.Send((response) =>
		{
			if (response.HasErrors)
			{
				return;
			}

			// Clear both lists
			BlueprintsToHide.Clear();
			BlueprintsToShow.Clear();

			// Set the current SlotToggleState for all slots that were updated
			ProfileManager.UpdateBlueprintPieces(response.ScriptData);
		});
	}

	/// <summary>
	/// Cancels pending CarPhotoStudio snapshot requests by variant ID for every car and blueprint
	/// slot. It returns early if the grid was never built, since the lists are still null then.
	/// </summary>
	private void RemoveAllSnapshotRequests()
	{
		if (OccupiedCarSlots == null || BlueprintSlots == null)
		{
			return;
		}

		foreach (MyCarsCarSlot carSlot in OccupiedCarSlots)
		{
			string variantId = carSlot.GetVariantId();
			CarPhotoStudio.CancelSnapshot(variantId);
		}
		
		foreach (MyCarsCarSlot carSlot in BlueprintSlots)
		{
			string variantId = carSlot.GetVariantId();
			CarPhotoStudio.CancelSnapshot(variantId);
		}
	}

	protected override void OnDestroy()
	{
		// Pending snapshot requests are cancelled before base teardown, while the slot lists still
		// exist.
		RemoveAllSnapshotRequests();
		base.OnDestroy();
	}

	protected override void Update()
	{
		// Both lists are checked every frame so snapshots follow scrolling. The null check inside
		// handles the time before the grid is built.
		base.Update();
		//We should only spend effort loading or unloading car snapshots if the screen is actually being shown to the player.
		LoadAndUnloadCarSnapshots(OccupiedCarSlots);
		LoadAndUnloadCarSnapshots(BlueprintSlots);
	}

	//This method is used to allow keyboard shortcuts to select slots.
	protected override void HandleKeyPresses()
	{
		base.HandleKeyPresses();

		// Letters A to Z follow one another in Unity's KeyCode enum, so KeyCode.A + i covers all
		// 26. Key A selects visible slot 0, B selects slot 1, and so on, so only the first 26
		// visible slots can be reached.
		for (int i = 0; i < 26; ++i)
		{
			KeyCode keyToCheck = (KeyCode)((int)KeyCode.A + i);
			if (Input.GetKeyDown(keyToCheck))
			{
				SelectVisibleSlot(i);
			}
		}
	}

	//This method is used to allow keyboard shortcuts to select slots.
	private void SelectVisibleSlot(int index)
	{
		int visibleSlotIndex = 0;
		List<MyCarsCarSlot>[] allSlotLists = { OccupiedCarSlots, EmptyCarSlots, new List<MyCarsCarSlot> { PurchasableCarSlot }, BlueprintSlots };//These are arranged in grid order.
		foreach (List<MyCarsCarSlot> slotList in allSlotLists)
		{
			foreach (MyCarsCarSlot carSlot in slotList)
			{
				if (carSlot == null || !carSlot.gameObject.activeInHierarchy)
				{
					continue;
				}

				if (visibleSlotIndex == index)
				{
					SelectSlot(carSlot);
					return;
				}
				++visibleSlotIndex;
			}
		}
	}

	//Only currently used for keyboard shortcuts.
	private void SelectSlot(MyCarsCarSlot slot)
	{
		Button.ButtonClickedEvent onClick = slot.onClick;
		if (onClick != null)
		{
			onClick.Invoke();
		}
	}
    
	/// <summary>
	/// For each slot, a deposit slot whose timer has finished starts a refresh, and the guard flag
	/// drops overlapping starts. Snapshot work happens only while Camera.current is non-null.
	/// On-screen slots without a snapshot get one loaded and off-screen slots have theirs deleted.
	/// </summary>
	private void LoadAndUnloadCarSnapshots(List<MyCarsCarSlot> slots)
	{
		if (slots == null)
		{
			return;
		}
		
		//Load the texture for cars that are on-screen, and unload them for cars that are off-screen,
		//to keep the memory footprint as low as we can...
		for (int i = 0; i < slots.Count; ++i)
		{
			MyCarsCarSlot slot = slots[i];

			if (slot.Type == MyCarsCarSlot.SlotType.Deposit && slot.TimerFinished())
			{
				StartCoroutine(SynchroniseAndRefreshScreen());
			}

			if (Camera.current != null && slot != null)
			{
				if (IsOnScreen(slot))
				{
					//We create a short delay for photos that have to be downloaded from an external source, to prevent the scene from
					//trying to load them all as soon as the player opens the car list. This is irrelevant for photos that are loaded
					//from the local app cache, so if there's already a cached image, we don't apply a delay.
					if (slot.SnapshotUnloaded)
					{
						// The cache check includes the first canvas's scale factor, so the cached
						// image size must match the current scaling.
						var imageIsCached = slot.SnapshotIsCached(BaseCellWidth, BaseCellHeight, Canvases[0].scaleFactor);
						// A 1 second delay applies only when the slot is at position 6 or later in
						// its list, more than 12 car slots exist, and no cached image exists. For
						// example, a blueprint at list position 8 with 15 car slots and no cached
						// image waits 1 second, while the same case with a cached image loads at
						// once.
						var shouldDelayLoading = i >= 6 && OccupiedCarSlots.Count > 12 && !imageIsCached;
						StartCoroutine(WaitAMomentThenLoadCarSnapshot(slot, shouldDelayLoading ? 1f : 0f));
					}
				}
				else
				{
					slot.DeleteCarSnapshot();
				}
			}
		}
	}

	/// <summary>
	/// After the delay, `this == null` uses Unity's overloaded equality to stop if the screen was
	/// destroyed meanwhile. Visibility is checked again because the player may have scrolled the
	/// slot away during the wait.
	/// </summary>
	private IEnumerator WaitAMomentThenLoadCarSnapshot(MyCarsCarSlot slot, float delay)
	{
		yield return new WaitForSeconds(delay);
		if (this == null)
		{
			yield break;
		}
		if (IsOnScreen(slot))
		{
			slot.LoadCarSnapshot(BaseCellWidth, BaseCellHeight);
		}
	}

	/// <summary>
	/// Tests horizontal overlap only; vertical position is never checked. The bottom-left and
	/// top-right corners are converted to screen x through the ScreenManager camera. For example,
	/// with pixelWidth 1920, a slot spanning x -100 to 150 counts as on-screen, but one spanning
	/// 1930 to 2200 does not.
	/// </summary>
	private bool IsOnScreen(MyCarsCarSlot slot)
	{
		if (slot == null)
		{
			return false;
		}

		RectTransform rt = slot.GetComponent<RectTransform>();
		rt.GetWorldCorners(RectCorners);
		
		float xMin = ScreenManager.ScreenManagerCamera.WorldToScreenPoint(RectCorners[0]).x;
		float xMax = ScreenManager.ScreenManagerCamera.WorldToScreenPoint(RectCorners[2]).x;

		return xMax >= 0 && xMin <= ScreenManager.ScreenManagerCamera.pixelWidth;//The slot is on-screen if it's at least partially inside the bounds of the screen.
	}
	
	#endregion
	
	//This method enables or disables the button used to toggle Sell Mode. This button should only be visible
	//if the player has 2 or more fully-owned cars, and if they've progressed far enough into the game for it to be relevant.
	private void InitSellButton()
	{
		// Counting stops at two, since only "at least two fully owned cars" matters.
		int numberOfFullyOwnedCars = 0;
		foreach (Car car in Profile.OwnedCars)
		{
			if (car.CarInstance.Status.PercentageOwned == 100)
			{
				++numberOfFullyOwnedCars;
			}
			if (numberOfFullyOwnedCars >= 2)
			{
				break;
			}
		}

		bool enableSell = numberOfFullyOwnedCars >= 2 && Profile.IsOnboardingFlagSet(eOnboardingFlag.EventFeedEnabled);
		// Every call leaves sell mode, and since PopulateCarGrid calls this, every rebuild does
		// too.
		InSellMode = false;
		SellButton.gameObject.SetActive(enableSell);

		UpdateSellUi();
	}

	//This method does all the necessary button-setting to get the car grid into the correct state to display Sell Mode.
	private void UpdateSellUi()
	{
		//Sell Mode toggle button...
		SetButtonState(SellButton, InSellMode ? ButtonState.Normal : ButtonState.Dimmed);

		//Customise Car buttons, Purchase buttons, and Sell buttons...
		foreach (MyCarsCarSlot carSlot in OccupiedCarSlots)
		{
			switch (carSlot.Type)
			{
				case MyCarsCarSlot.SlotType.Normal://This type of car slot has a Sell button in the normal view. In Sell Mode, we need to hide the Customise Car button and show the Sell button.
					carSlot.SellButtonGroup.SetActive(InSellMode);
					break;

				case MyCarsCarSlot.SlotType.Ghost://This type of car slot has a button to purchase the next available slot in the normal view. In Sell Mode, we need to hide the Purchase button and show the Sell button.
					carSlot.SellButtonGroup.SetActive(InSellMode);
					carSlot.ActionButtonGroup.SetActive(!InSellMode);
					break;
			}
		}
	}
    
    #region Car Grid:
    
    /// <summary>
    /// Tears down and rebuilds every slot from the profile. The only exception is the level-up
    /// template, which SortGrid expects to stay at sibling index 0. Callers rely on it to reapply
    /// filter, sort and sell state.
    /// </summary>
    private void PopulateCarGrid()
	{
		//First empty out any existing slots...
		MyCarsCarSlot[] slotsInGrid = CarGrid.gameObject.GetComponentsInChildren<MyCarsCarSlot>(true);
		foreach (MyCarsCarSlot slot in slotsInGrid)
		{
			if (slot.Type == MyCarsCarSlot.SlotType.LevelUpTemplate)
			{
				continue;
			}

			Destroy(slot.gameObject);
		}

		//Then rebuild it...
		AllCarSlots = new List<MyCarsCarSlot>();
		OccupiedCarSlots = new List<MyCarsCarSlot>();
		BlueprintSlots = new List<MyCarsCarSlot>();
		EmptyCarSlots = new List<MyCarsCarSlot>();
		PurchasableCarSlot = null;
		SlotCount = 0;

		//Start with slots containing cars...
		for (int i = 0; i < Profile.OwnedCars.Count; ++i)
		{
			Car car = Profile.OwnedCars[i];

			MyCarsCarSlot slot = AddSlot();

			if (car.CarInstance.Status.PercentageOwned < 100)//Is this a deposit slot?
			{
				slot.Type = MyCarsCarSlot.SlotType.Deposit;
				slot.ActionButtonCallback = UI_MakeRepayment;
				slot.SlotButton.interactable = false;
			}
			else if (i < Profile.OwnedCarSlots)//Are we using or locking this slot?
			{
				slot.Type = MyCarsCarSlot.SlotType.Normal;
			}
			else//If we've passed the number of currently-owned slots, this must be a ghost slot, which tells the player that they can buy another slot.
			{
				slot.Type = MyCarsCarSlot.SlotType.Ghost;
				slot.SlotCost = SingletonBehaviour<SlotCostManager>.Instance.GetCostOfSlot(Profile.OwnedCarSlots + 1);
				slot.ActionButtonCallback = UI_ShowPurchaseSlotDialog;
				slot.SlotButton.interactable = false;
			}

			slot.CarData = car;
			// Index is the car's position in Profile.OwnedCars. Slot purchase, payment and sale
			// use it to index back into that list, so it is only valid until the next change to
			// the list.
			slot.Index = i;
			slot.gameObject.SetActive(true);
			slot.Initialise();
			slot.gameObject.transform.SetParent(CarGrid.transform, false);

			OccupiedCarSlots.Add(slot);
			AllCarSlots.Add(slot);
		}

		{
			//Next do slots never used before...
			int slotsRemaining = Profile.OwnedCarSlots - Profile.OwnedCars.Count;
			if (slotsRemaining > 0)
			{
				for (int i = 0; i < slotsRemaining; ++i)
				{
					MyCarsCarSlot slot = AddSlot();
					slot.Type = MyCarsCarSlot.SlotType.Empty;
					slot.ActionButtonCallback = UI_GoToDealer;
					slot.SlotButton.interactable = false;
					slot.gameObject.SetActive(true);
					slot.Initialise();
					slot.gameObject.transform.SetParent(CarGrid.transform, false);

					EmptyCarSlots.Add(slot);
					AllCarSlots.Add(slot);
				}
			}

			//After that, we show the next purchasable car slot...
			if (Profile.OwnedCars.Count <= Profile.OwnedCarSlots && Profile.OwnedCars.Count >= SingletonBehaviour<SlotCostManager>.Instance.MinCarsBeforeShowingPurchasableSlot && SingletonBehaviour<SlotCostManager>.Instance.MinCarsBeforeShowingPurchasableSlot != -1)
			{
				MyCarsCarSlot slot = AddSlot();
				slot.Type = MyCarsCarSlot.SlotType.Purchasable;
				slot.ActionButtonCallback = UI_ShowPurchaseSlotDialog;
				slot.SlotCost = SingletonBehaviour<SlotCostManager>.Instance.GetCostOfSlot(Profile.OwnedCarSlots + 1);
				slot.SlotButton.interactable = false;
				slot.gameObject.SetActive(true);
				slot.Initialise();
				slot.gameObject.transform.SetParent(CarGrid.transform, false);
				PurchasableCarSlot = slot;

				AllCarSlots.Add(slot);
			}

			//Finally, blueprints
			List<CarBlueprintData> reversedList = new List<CarBlueprintData>(Profile.BlueprintPieces); // Reversed because the server has already done the work for us by ordering them, so the UI just needs do display in the order it gets handed
			reversedList.Reverse();
			for (int i = 0; i < reversedList.Count; ++i)
			{
				CarBlueprintData blueprint = reversedList[i];

				// Blueprints with no pieces get no slot. The loop index still advances, so
				// blueprint Index values can have gaps but keep the reversed server order for
				// SortByIndex.
				if (blueprint.Pieces == 0)
				{
					continue;
				}

				MyCarsCarSlot slot = AddSlot();
				slot.Type = MyCarsCarSlot.SlotType.Blueprint;
				slot.ActionButtonCallback = UI_ShowPurchaseBlueprintDialog;
				slot.ActionButton2Callback = UI_ToggleHideBlueprint;
				slot.BlueprintData = blueprint;
				slot.Index = i;
				slot.gameObject.SetActive(true);
				slot.Initialise();
				slot.gameObject.transform.SetParent(CarGrid.transform, false);

				BlueprintSlots.Add(slot);
				AllCarSlots.Add(slot);
			}
			
			// The filter sets which slots are active, the sort sets sibling order, and
			// InitSellButton resets sell mode on the freshly built slots.
			ApplyFilter();
			ApplySort();
			InitSellButton();
		}
	}

	/// <summary>
	/// The clone starts inactive because the template is inactive, so callers activate it after
	/// setting its type. The fade delay uses integer division, so slots appear in pairs: slot 1 at
	/// 0 seconds, slots 2 and 3 at 0.1 seconds, and slots 4 and 5 at 0.2 seconds.
	/// </summary>
	private MyCarsCarSlot AddSlot()
	{
		GameObject go = GameObject.Instantiate(CarSlotTemplate);
		SlotCount++;
		MyCarsCarSlot newCarSlot = go.GetComponent<MyCarsCarSlot>();
		float delay = (SlotCount / 2) * 0.1f;
		newCarSlot.SetFadeDelay(delay);
		return newCarSlot;
	}

	/// <summary>
	/// With the blueprint filter active, every non-blueprint slot is hidden, along with hidden
	/// blueprints unless ShowHiddenBlueprints is set. With it inactive, each blueprint slot's
	/// active state is set from its hidden flag and ShowHiddenBlueprints.
	/// </summary>
	private void FilterByBlueprintSlots(ButtonState defaultState)
	{
		bool filterActive = Filter == FilterType.Blueprint;
		SetButtonState(BlueprintFilterButton, filterActive ? ButtonState.Selected : defaultState);
		if (filterActive)
		{
			foreach (MyCarsCarSlot slot in AllCarSlots)
			{
				slot.gameObject.SetActive(slot.Type == MyCarsCarSlot.SlotType.Blueprint && (!slot.BlueprintData.IsHidden || ShowHiddenBlueprints));
			}
		}
		else
		{
			foreach (MyCarsCarSlot blueprintOnlySlot in BlueprintSlots)
			{
				blueprintOnlySlot.gameObject.SetActive(blueprintOnlySlot.BlueprintData.IsHidden == false || ShowHiddenBlueprints);
			}
		}
	}

	/// <summary>
	/// Does nothing to visibility unless the Event filter is active. Empty and Purchasable slots
	/// are always shown then.
	/// </summary>
	private void FilterByEligibleCars(ButtonState defaultState)
	{
		bool filterActive = Filter == FilterType.Event;
		SetButtonState(EligibleCarsFilterButton, filterActive ? ButtonState.Selected : defaultState);
		if (!filterActive)
		{
			return;
		}

		foreach (MyCarsCarSlot slot in AllCarSlots)
		{
			if (slot.Type == MyCarsCarSlot.SlotType.Empty || slot.Type == MyCarsCarSlot.SlotType.Purchasable)
			{
				slot.gameObject.SetActive(true);
			}
			else
			{
				eEligibilityFlags eligibility;
				// A blueprint is judged as its variant with a fresh CarUpgradeStatus, that is,
				// with no upgrades applied. Car-backed slots, including Deposit and Ghost, are
				// judged from their CarData.
				if (slot.Type == MyCarsCarSlot.SlotType.Blueprint)
				{
					eligibility = RaceEventManager.CurrentRaceEvent.GetCarEligibility(slot.BlueprintData.CarVariant, new CarUpgradeStatus());
				}
				else
				{
					eligibility = RaceEventManager.CurrentRaceEvent.GetCarEligibility(slot.CarData);
				}
				slot.gameObject.SetActive(eligibility == eEligibilityFlags.Eligible);
			}
		}
	}

	/// <summary>
	/// Non-class filters leave the class string empty, so the four class buttons get their state
	/// and the method returns without touching visibility.
	/// </summary>
	private void FilterByClass(ButtonState defaultState)
	{
		string carClass = string.Empty;
		switch (Filter)
		{
			case FilterType.ClassS:
				carClass = "S";
				break;

			case FilterType.ClassA:
				carClass = "A";
				break;

			case FilterType.ClassB:
				carClass = "B";
				break;

			case FilterType.ClassC:
				carClass = "C";
				break;
		}

		SetButtonState(ClassSFilterButton, carClass == "S" ? ButtonState.Selected : defaultState);
		SetButtonState(ClassAFilterButton, carClass == "A" ? ButtonState.Selected : defaultState);
		SetButtonState(ClassBFilterButton, carClass == "B" ? ButtonState.Selected : defaultState);
		SetButtonState(ClassCFilterButton, carClass == "C" ? ButtonState.Selected : defaultState);

		if (String.IsNullOrEmpty(carClass))
		{
			return;
		}

		// Only the first Empty slot stays visible as a placeholder, and the purchasable slot shows
		// only when no Empty slot exists. For example, 3 Empty slots plus a purchasable slot leave
		// just the first Empty slot visible, while 0 Empty slots show the purchasable slot.
		bool allEmptySlotsPlaceholderExists = AllCarSlots.Exists(x => x.Type == MyCarsCarSlot.SlotType.Empty);
		bool allEmptySlotsPlaceholderObtained = false;

		foreach (MyCarsCarSlot slot in AllCarSlots)
		{
			if (slot.Type == MyCarsCarSlot.SlotType.Empty)
			{
				slot.gameObject.SetActive(!allEmptySlotsPlaceholderObtained);
				allEmptySlotsPlaceholderObtained = true;
			}
			else if (slot.Type == MyCarsCarSlot.SlotType.Purchasable)
			{
				slot.gameObject.SetActive(!allEmptySlotsPlaceholderExists);
			}
			else
			{
				// A slot with neither car nor blueprint data keeps whatever active state it
				// already had.
				if (slot.CarData == null && slot.BlueprintData == null)
				{
					continue;
				}
				if (slot.Type == MyCarsCarSlot.SlotType.Blueprint)
				{
					// Blueprints are matched on their model's class, while owned cars use
					// CarPerformanceParams.VisibleClass of the instance.
					slot.gameObject.SetActive(slot.BlueprintData.CarVariant.ModelData.Class == carClass);
				}
				else
				{
					slot.gameObject.SetActive(CarPerformanceParams.VisibleClass(slot.CarData.CarInstance) == carClass);
				}
			}
		}
	}

	/// <summary>
	/// Requires a CanvasGroup on every button passed in, because alpha is what dims it.
	/// </summary>
	private void SetButtonState(Button button, ButtonState state)
	{
		CanvasGroup cg = button.GetComponent<CanvasGroup>();

		switch (state)
		{
			case ButtonState.Normal:
				SetSprite(button, NormalButtonSprite);
				cg.alpha = 1;
				break;

			case ButtonState.Dimmed:
				SetSprite(button, NormalButtonSprite);
				cg.alpha = 0.5f;
				break;

			case ButtonState.Selected:
				SetSprite(button, SelectedButtonSprite);
				cg.alpha = 1;
				break;
		}
	}

	/// <summary>
	/// SpriteState is a struct, so it is copied, changed and assigned back. Setting the highlighted
	/// and disabled sprites too keeps the chosen look under hover and when disabled. The target
	/// graphic must be an Image.
	/// </summary>
	private void SetSprite(Button button, Sprite sprite)
	{
		SpriteState cgroup = button.spriteState;
		cgroup.highlightedSprite = sprite;
		cgroup.disabledSprite = sprite;
		button.spriteState = cgroup;
		(button.targetGraphic as UnityEngine.UI.Image).sprite = sprite;
	}
	
	private void SetOrToggleFilter(FilterType newFilter)
	{
		// For example, with ClassA active, pressing the A filter again gives None, while pressing
		// S switches straight to ClassS.
		Filter = Filter != newFilter ? newFilter : FilterType.None; //Set the filter, or toggle it off if it is already set.
		ApplyFilter();
	}

	private void ApplyFilter()
	{
		// Buttons not selected are dimmed while any filter is on, and shown normally otherwise.
		ButtonState defaultState = Filter != FilterType.None ? ButtonState.Dimmed : ButtonState.Normal;//When a filter is active, dimmed buttons are default. When not, normal buttons are default.

		// Each Filter… method changes visibility only when its own filter is active, and None
		// re-activates everything. The blueprint pass runs last so the hidden-blueprint rule
		// always applies.
		FilterByClass(defaultState);
		FilterByEligibleCars(defaultState);

		if (Filter == FilterType.None)
		{
			foreach (MyCarsCarSlot slot in AllCarSlots)
			{
				slot.gameObject.SetActive(true);
			}
		}

		FilterByBlueprintSlots(defaultState);
	}
	
	/// <summary>
	/// Sets the sort button label, then reorders the lists and the grid.
	/// </summary>
	private void ApplySort()
	{
		switch (Sort)
		{
		case SortType.IndexAscending:
			SortButtonText.text = "0-9";
				SortByIndex(false);
				break;
			
		case SortType.IndexDescending:
			SortButtonText.text = "9-0";
				SortByIndex(true);
				break;
			
		case SortType.NameAscending:
			SortButtonText.text = "A-Z";
				SortAlphabetically(false);
				break;
			
		case SortType.NameDescending:
			SortButtonText.text = "Z-A";
				SortAlphabetically(true);
				break;
				
			default:
				break;
		}
	}

	/// <summary>
	/// Cars sort by instance FullName and blueprints by variant FullName, each within its own
	/// group, so groups never mix. Reverse negates the comparison, and culture-sensitive string
	/// comparison is used.
	/// </summary>
	private void SortAlphabetically(bool reverse)
	{
		OccupiedCarSlots.Sort(delegate(MyCarsCarSlot a, MyCarsCarSlot b) { int result = a.CarData.CarInstance.Item.FullName.CompareTo(b.CarData.CarInstance.Item.FullName); return reverse ? -result : result; });
		BlueprintSlots.Sort(delegate(MyCarsCarSlot a, MyCarsCarSlot b) { int result = a.BlueprintData.CarVariant.FullName.CompareTo(b.BlueprintData.CarVariant.FullName); return reverse ? -result : result; });
		SortGrid();
	}

	/// <summary>
	/// Index is the position given in PopulateCarGrid, so ascending restores the profile's car
	/// order and the reversed server blueprint order.
	/// </summary>
	private void SortByIndex(bool reverse)
	{
		OccupiedCarSlots.Sort(delegate(MyCarsCarSlot a, MyCarsCarSlot b) { int result = a.Index.CompareTo(b.Index); return reverse ? -result : result; });
		BlueprintSlots.Sort(delegate(MyCarsCarSlot a, MyCarsCarSlot b) { int result = a.Index.CompareTo(b.Index); return reverse ? -result : result; });
		SortGrid();
	}

	/// <summary>
	/// Rewrites sibling indices in grid order: cars, Empty slots, purchasable, blueprints. For
	/// example, 2 cars, 1 Empty slot, a purchasable slot and 3 blueprints get indices 1–2, 3, 4 and
	/// 5–7. The grid lays children out by this order, hence the rebuild mark at the end.
	/// </summary>
	private void SortGrid()
	{
		int index = 1; //The Level Up Template stays at index 0, so it's assumed unnecessary to sort, hence index starts with 1.
		foreach (MyCarsCarSlot slot in OccupiedCarSlots)
		{
			if (slot == null || slot.gameObject == null)
			{
				continue;
			}

			slot.gameObject.transform.SetSiblingIndex(index);
			++index;
		}
		
		foreach (MyCarsCarSlot slot in EmptyCarSlots)
		{
			if (slot == null || slot.gameObject == null)
			{
				continue;
			}

			slot.gameObject.transform.SetSiblingIndex(index);
			++index;
		}
		
		if (PurchasableCarSlot != null)
		{
			PurchasableCarSlot.transform.SetSiblingIndex(index);
			++index;
		}

		foreach (MyCarsCarSlot blueprint in BlueprintSlots)
		{
			if (blueprint == null || blueprint.gameObject == null)
			{
				continue;
			}
			
			blueprint.gameObject.transform.SetSiblingIndex(index);
			++index;
		}

		RectTransform rt = CarGrid.GetComponent<RectTransform>();
		LayoutRebuilder.MarkLayoutForRebuild(rt);
    }

	/// <summary>
	/// Waits for slot costs and then blueprint costs so the prices given to slots and dialogs come
	/// from fresh data, then rebuilds the grid.
	/// </summary>
	private IEnumerator SynchroniseAndRefreshScreen()
	{
		if (SynchronisationAndRefreshInProgress)
		{
			yield break;
		}
		SynchronisationAndRefreshInProgress = true;
		GenericStatus slotCostsStatus = new GenericStatus();
		yield return StartCoroutine(SingletonBehaviour<SlotCostManager>.Instance.GetSlotCostsCoroutine(slotCostsStatus));

		GenericStatus blueprintCostStatus = new GenericStatus();
		yield return StartCoroutine(SingletonBehaviour<BlueprintCostManager>.Instance.GetBlueprintCostsCoroutine(blueprintCostStatus));

		PopulateCarGrid();
		// The guard is cleared before the scroll animation, so a new refresh can start while
		// scrolling.
		SynchronisationAndRefreshInProgress = false;
		
		if (InitialScrollBarPos != 0)
		{
			float scrollSpeed = 0;
			
			do
			{
				// Progress rises by deltaTime/0.6 per frame, giving a roughly 0.6 second cubic
				// ease. For example, at 60 fps each frame adds about 0.028, and at progress 0.5
				// the scrollbar sits at half of the saved position.
				scrollSpeed += Time.deltaTime / 0.6f;
				scrollSpeed = Mathf.Min(scrollSpeed, 1.0f); // Clamp to a 0-1 range.
				Scrollbar.value = EasingFunctions.CubicEaseInOut(scrollSpeed) * InitialScrollBarPos;
				yield return null;
			} while (scrollSpeed < 1.0f);

			InitialScrollBarPos = 0;
		}
    }

    #endregion

    

    #region Purchase Details:
    
    /// <summary>
    /// Remembers the slot so confirmation can tell a Ghost car's slot from the generic purchasable
    /// one. The price goes in the second of two button cost entries. The start event is logged
    /// whenever the player can afford it, even if the dialog settings are missing.
    /// </summary>
    private void UI_ShowPurchaseSlotDialog(MyCarsCarSlot carSlot)
	{
        CarSlotInContext = carSlot;
        int priceOfSlot = SingletonBehaviour<SlotCostManager>.Instance.GetCostOfSlot(Profile.OwnedCarSlots + 1);
        if (Profile.CurrentPremium >= priceOfSlot)
	    {
		    DialogBoxSettingsBehaviour settings = GetDialogBoxSettings("BuySlotConfirmation");
            if (settings != null)
            {
	            settings.ButtonCost = new ButtonCostAndType[2];
	            settings.ButtonCost[1] = new ButtonCostAndType{Cost = priceOfSlot, Type = Currency.eType.Gold};
	            ShowDialogBox(settings);
            }

            AnalyticsManager.OnSlotPurchaseStart(priceOfSlot);
	    }
	    else
	    {
		    ShowInsufficientFundsDialog("TEXT_MY_CARS_BUY_SLOT_INSUFFICIENT_FUNDS_DIALOG_TEXT");
	    }
    }

    /// <summary>
    /// The balance is checked again because it may have changed while the dialog was open. Only a
    /// Ghost context sends its car ID and variant; otherwise null values go through MyCarsRequest.
    /// </summary>
    public void UI_ConfirmPurchaseSlot()
    {
        int expectedPrice = SingletonBehaviour<SlotCostManager>.Instance.GetCostOfSlot(Profile.OwnedCarSlots + 1);
        if (Profile.CurrentPremium < expectedPrice)
        {
            ShowInsufficientFundsDialog("TEXT_MY_CARS_BUY_SLOT_INSUFFICIENT_FUNDS_DIALOG_TEXT");
            return;
        }

        int? carId = null;
        string variantId = null;
        if (CarSlotInContext != null && CarSlotInContext.Type == MyCarsCarSlot.SlotType.Ghost)
        {
            CarInventoryInstance carInstance = Profile.OwnedCars[CarSlotInContext.Index].CarInstance;
            carId = carInstance.CarID;
            variantId = carInstance.Item.CarVariantID;
        }

        MyCarsRequest("purchaseSlot", variantId, carId, expectedPrice, (response) =>
        {
            if (response.HasErrors)
            {
                return;
            }

            GameSparks.Core.GSData data = response.ScriptData;            
            int? newSlotCount = data.GetInt("slots");
            if (!newSlotCount.HasValue)
            {
                Debug.LogError(Topic.Cars, "Failed to get \"slots\" number from the MyCarsScreen purchaseSlot response");
                return;
            }
            
            bool balanceUpdated = CurrencyManager.UpdateBalances(data);
            if (!balanceUpdated)
            {
                return;
            }

            int newPrice = 0;
            if (data.ContainsKey("newPrice"))
            {
                newPrice = data.GetInt("newPrice") ?? 0;
                NewSlotCostString = Currency.Hard(newPrice);

                // A "newPrice" with a slot count that is not one more than owned is treated as a
                // cost change. For example, 5 owned slots and "slots" 6 continue normally, while
                // "slots" 5 opens the changed-cost dialog and returns without rebuilding.
                if (newSlotCount - 1 != Profile.OwnedCarSlots)
                {
                    DialogBoxSettingsBehaviour slotCostChangedSettings = GetDialogBoxSettings("SlotCostChangedConfirmation");

                    if (slotCostChangedSettings != null)
                    {
                        slotCostChangedSettings.ButtonCost = new ButtonCostAndType[2];
                        slotCostChangedSettings.ButtonCost[1] = new ButtonCostAndType {Cost = newPrice, Type = Currency.eType.Gold};
                        ShowDialogBox(slotCostChangedSettings);
                    }

                    Profile.OwnedCarSlots = newSlotCount.Value;
                    return;
                }
            }

            Profile.OwnedCarSlots = newSlotCount.Value;

            // Moves the Ghost car into the last owned position. For example, with 5 owned slots
            // after purchase, a Ghost car at index 7 is taken out and inserted at index 4, so the
            // rebuild makes it a Normal slot.
            if (CarSlotInContext != null && 
                CarSlotInContext.Type == MyCarsCarSlot.SlotType.Ghost &&
                CarSlotInContext.Index > Profile.OwnedCarSlots - 1)
            {
                // Move up car that replaces this purchasable slot
                int replacedSlotIndex = CarSlotInContext.Index;    
                int movedCarIndex = Profile.OwnedCarSlots - 1;

                Car upgradedCar = Profile.OwnedCars.TakeAt(replacedSlotIndex);
                Profile.OwnedCars.Insert(movedCarIndex, upgradedCar);
            }

            AnalyticsManager.OnSlotPurchaseComplete(expectedPrice);

            // Reports the slot purchase against the latest in-app purchase once, then clears that
            // data so it is not reported again.
            if (Profile.LastIAPData != null)
            {
                string iapPrice = !string.IsNullOrEmpty(Profile.LastIAPData.Price) ? Profile.LastIAPData.Price : "unknown";
                AnalyticsManager.OnSlotPurchaseAfterIAP(expectedPrice, iapPrice, Profile.LastIAPData.CurrencyReceived);
                Profile.LastIAPData = null;
            }

            ProfileManager.UpdateLifetimeCurrencyStats(data);
            Profile.Save();
            PopulateCarGrid();
        });
    }

    /// <summary>
    /// Missing pieces are PiecesRequired minus Pieces. Slot cost is added only when no free slot
    /// exists. For example, with 5 slots, 5 cars, a completion cost of 300 and a slot cost of 200
    /// the price is 500; with 4 cars it is 300. Players who do not qualify get the
    /// not-enough-pieces dialog instead.
    /// </summary>
    public void UI_ShowPurchaseBlueprintDialog(MyCarsCarSlot carSlot)
	{
		CarSlotInContext = carSlot;
		CarBlueprintData blueprint = carSlot.BlueprintData;

		if (blueprint != null)
		{
			int blueprintsRequired = BlueprintCostManager.GetBlueprintsRequiredToQualifyForPurchase(blueprint);
			int piecesRequired = blueprint.PiecesRequired - blueprint.Pieces;
			int priceOfCompletion = SingletonBehaviour<BlueprintCostManager>.Instance.GetCostToComplete(blueprint.CarVariant.CarVariantID, piecesRequired);
			int costOfNewSlot = SingletonBehaviour<SlotCostManager>.Instance.GetCostOfSlot(Profile.OwnedCarSlots + 1);
			if (BlueprintCostManager.DoesPlayerQualifyForBlueprintPurchase(blueprint))
			{
				int finalPrice = priceOfCompletion;
				if (Profile.OwnedCarSlots <= Profile.OwnedCars.Count)
				{
					finalPrice += costOfNewSlot;
				}

				DialogBoxSettingsBehaviour dialogBoxSettingsBehaviour = GetDialogBoxSettings("BuyBlueprintConfirmation");
				dialogBoxSettingsBehaviour.Title = Language.Get("TEXT_BLUEPRINT_COMPLETE");
				dialogBoxSettingsBehaviour.Text = Language.Format("TEXT_BLUEPRINT_BUY_REMAINING", piecesRequired, blueprint.PiecesRequired);
				dialogBoxSettingsBehaviour.ButtonCost = new ButtonCostAndType[2];
				dialogBoxSettingsBehaviour.ButtonCost[1] = new ButtonCostAndType { Cost = finalPrice, Type = Currency.eType.Gold, Scale = false };
				DialogBoxPurchaseBlueprint dialogBoxPurchaseBlueprint = UIScreen.ShowDialogBox<DialogBoxPurchaseBlueprint>(dialogBoxSettingsBehaviour);
				dialogBoxPurchaseBlueprint.SetVariant(blueprint.CarVariant.CarVariantID, blueprint.CarVariant.FullName);
			}
			else
			{
				DialogBoxSettingsBehaviour dialogBoxSettingsBehaviour = GetDialogBoxSettings("BuyBlueprintNotEnoughPieces");
				dialogBoxSettingsBehaviour.Title = Language.Get("TEXT_BLUEPRINT_COMPLETE");
				dialogBoxSettingsBehaviour.Text = Language.Format("TEXT_BLUEPRINT_NOT_ENOUGH_PIECES", blueprintsRequired, blueprint.PiecesRequired);
				DialogBoxPurchaseBlueprint dialogBoxPurchaseBlueprint = UIScreen.ShowDialogBox<DialogBoxPurchaseBlueprint>(dialogBoxSettingsBehaviour);
				dialogBoxPurchaseBlueprint.SetVariant(blueprint.CarVariant.CarVariantID, blueprint.CarVariant.FullName);
			}

			// Percentage is pieces owned over pieces required. For example, 7 of 10 gives 70.
			AnalyticsManager.OnBlueprintBuyStart(
				blueprint.CarVariant.BaseClass(), 
				blueprint.CarVariant.CarVariantID, 
				(int)((float)blueprint.Pieces / (float)blueprint.PiecesRequired * 100.0f),
				blueprint.PiecesRequired, 
				blueprint.PiecesRequired - blueprint.Pieces,
				priceOfCompletion,
				costOfNewSlot,
				priceOfCompletion + costOfNewSlot);
		}
	}
	
	/// <summary>
	/// Recomputes the price exactly as UI_ShowPurchaseBlueprintDialog showed it, so client and
	/// server compare the same number. It needs CarSlotInContext to be a blueprint slot.
	/// </summary>
	public void UI_ConfirmPurchaseBlueprint()
    {
        CarBlueprintData carBlueprintData = CarSlotInContext.BlueprintData;
        int piecesRequired = carBlueprintData.PiecesRequired - carBlueprintData.Pieces;
        int expectedPrice = SingletonBehaviour<BlueprintCostManager>.Instance.GetCostToComplete(carBlueprintData.CarVariant.CarVariantID, piecesRequired);
        if (Profile.OwnedCarSlots <= Profile.OwnedCars.Count)
        {
            expectedPrice += SingletonBehaviour<SlotCostManager>.Instance.GetCostOfSlot(Profile.OwnedCarSlots + 1);
        }
        ConfirmPurchaseBlueprint(CarSlotInContext, expectedPrice);
	}

    /// <summary>
    /// Checks Balance(true) locally before sending. A reply with "playerCars" is success. A reply
    /// with "newPrice" corrects the cost cache and offers the new price. Any other reply without
    /// errors shows the not-enough-gold dialog.
    /// </summary>
    private void ConfirmPurchaseBlueprint(MyCarsCarSlot carSlot, int expectedPrice)
    {
        CarBlueprintData blueprintData = carSlot.BlueprintData;
        string variantId = blueprintData.CarVariant.CarVariantID;
        if (ProfileManager.Balance(true) < expectedPrice)
        {
            GenericDialogBoxes.ShowGenericNotEnoughGoldDialog();
            return;
        }
        new GameSparks.Api.Requests.LogEventRequest().SetEventKey("BlueprintPurchaseRequest")
            .SetEventAttribute("variantId", variantId)
            .SetEventAttribute("expectedPrice", expectedPrice)
            .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.MyCars_BlueprintPurchase)
            .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.MyCars_BlueprintPurchase)
            .LogResponse(ResponseFlags.ShowOverlay, response =>
            {
                if (!response.HasErrors)
                {
                    if (response.ScriptData.ContainsKey("playerCars"))
                    {
                        ProfileManager.UpdateOwnedCars(response.ScriptData);
                        ProfileManager.UpdateCarSlots(response.ScriptData);
                        ProfileManager.UpdateBlueprintPieces(response.ScriptData);
                        CurrencyManager.UpdateBalances(response.ScriptData);
                        // The refresh runs as a coroutine, so the grid is rebuilt after this
                        // callback returns, once costs have been fetched again.
                        StartCoroutine(SynchroniseAndRefreshScreen());

                        int pieceCount = blueprintData.PiecesRequired - blueprintData.Pieces;
                        int priceOfCompletion =
                            SingletonBehaviour<BlueprintCostManager>.Instance.GetCostToComplete(
                                blueprintData.CarVariant.CarVariantID, pieceCount);

                        int priceOfSlot =
                            SingletonBehaviour<SlotCostManager>.Instance.GetCostOfSlot(Profile.OwnedCarSlots + 1);

                        var profile = ProfileManager.PlayerProfile;
                        if (profile.LastIAPData != null)
                        {
                            var iapPrice = !string.IsNullOrEmpty(profile.LastIAPData.Price)
                                ? profile.LastIAPData.Price
                                : "unknown";

                            AnalyticsManager.OnBlueprintPurchaseAfterIAP(blueprintData.CarVariant.CarVariantID, iapPrice, profile.LastIAPData.CurrencyReceived);
                            profile.LastIAPData = null;
                            profile.Save();
                        }

                        AnalyticsManager.OnBlueprintBuyComplete(
                            blueprintData.CarVariant.BaseClass(),
                            blueprintData.CarVariant.CarVariantID,
                            (int)((float)blueprintData.Pieces / (float)blueprintData.PiecesRequired * 100.0f),
                            blueprintData.PiecesRequired,
                            blueprintData.PiecesRequired - blueprintData.Pieces,
                            priceOfCompletion,
                            priceOfSlot,
                            priceOfCompletion + priceOfSlot);
                    }
                    else if (response.ScriptData.ContainsKey("newPrice"))
                    {
                        int serverNewPrice = (int) response.ScriptData.GetInt("newPrice");
                        Debug.LogWarning(Topic.Performance, "The price of this Blueprint is wrong! We thought it was {0}G, but the server says it's {1}G.", expectedPrice, serverNewPrice);
                        int pieceCount = blueprintData.PiecesRequired - blueprintData.Pieces;
                        // Correcting the cache entry means the next GetCostToComplete for this
                        // variant and piece count returns the server's price.
                        SingletonBehaviour<BlueprintCostManager>.Instance.CorrectCacheEntry(variantId, pieceCount, serverNewPrice);
                        ShowBlueprintPriceChangedDialog(CarSlotInContext, serverNewPrice);
                    }
                    else
                    {
                        GenericDialogBoxes.ShowGenericNotEnoughGoldDialog();
                    }
                }
            });
    }

    /// <summary>
    /// Back triggers option 0, which is Cancel. Buy checks the balance against the new price and
    /// resends, so a further price change from the server opens this dialog again.
    /// </summary>
    private void ShowBlueprintPriceChangedDialog(MyCarsCarSlot carSlot, int newPrice)
    {
        string carName = Language.Get(carSlot.BlueprintData.CarVariant.ShortName);
        DialogBoxSettings settings = new DialogBoxSettings() 
        { 
            DisableAutoTranslate = true,
            Title = Language.Get("TEXT_PURCHASE_DIALOG_NEW_PRICE_TITLE"),
            Text = Language.Format("TEXT_BLUEPRINT_PURCHASE_PRICE_CHANGED_DIALOG_TEXT", carName, Currency.Hard(newPrice)),
            OptionToTriggerOnBackButton = 0,
            PrefabName = "DialogBox_Blank_Untranslated",
            UntranslatedAnalyticsText = "TEXT_BLUEPRINT_PURCHASE_PRICE_CHANGED_DIALOG_TEXT",
            ButtonCost = new ButtonCostAndType[2]
        };
        settings.ButtonCost[1] = new ButtonCostAndType { Cost = newPrice, Type = Currency.eType.Gold, Scale = false };

        settings.AddButton(Language.Get("TEXT_CANCEL"), () =>
        {
            AudioManager.PlaySfx(SFX.UI.Back);
        });

        settings.AddButton(Language.Get("TEXT_BUY"), () =>
        {
            AudioManager.PlaySfx(SFX.UI.Select);
            if (Profile.CurrentPremium < newPrice)
            {
                GenericDialogBoxes.ShowGenericNotEnoughGoldDialog();
            }
            else
            {
                ConfirmPurchaseBlueprint(carSlot, newPrice);
            }
        });

        ShowDialogBox(settings);
    }

    #endregion

    

    #region Sell Car:
    
    /// <summary>
    /// Refuses while a sale is pending. Otherwise it fills CarToSell and CarSellValue for the
    /// confirmation dialog and logs the sell start.
    /// </summary>
    public void UI_ShowSellDialog(MyCarsCarSlot carSlot)
    {
        if (RequestInProgress)
        {
            Debug.LogWarning(Topic.Cars, "Wait a sec; GameSparks still hasn't got back to us about the current request!");
            return;
        }

        CarSlotInContext = carSlot;
        CarToSell = carSlot.CarData.CarInstance.Item.FullName;
        CarSellValue = Currency.Hard(CarSlotInContext.CarData.SellValue);
        AnalyticsManager.OnCarSellStart(
            CarSlotInContext.CarData,
            CarPerformanceParams.VisibleClass(CarSlotInContext.CarData.CarInstance),
            CarSlotInContext.CarData.CarInstance.Item.Rarity,
            CarSlotInContext.CarData.SellValue.ToString());

        ShowDialogBox("SellCarConfirmation");
    }

    public void UI_ConfirmSellCar()
	{
		if (CarSlotInContext == null)
		{
		    Debug.LogError(Topic.Cars, "ARG; UI_ConfirmSellCar() was called but we have no idea which car to sell!");
			return;
		}

		// nameof gives the literal "C", compared against each owned car's model class.
		const string cClass = nameof(CarPerformanceParams.CarClass.C);
	    List<Car> cars = Profile.OwnedCars.FindAll(car => car.CarInstance.Item.ModelData.Class == cClass);

        // If the player is selling a C class car and only has 1 C class car, and they have not reached the
        // upper limit of their race bonuses, show them the 'really?' dialog.
	    if (cars.Count == 1 && CarSlotInContext.CarData.CarInstance.Item.ModelData.Class == cClass && RaceBonusManager.GetDesiredBet() < 2000)
	    {
            DeferredAction.InvokeNextFrame(() => ShowDialogBox("ReallySellCarConfirmation"));
        }
	    else
	    {
	        UI_ReallyConfirmSellCar();
	    }
	}

    public void UI_ReallyConfirmSellCar()
    {
        bool logAsCheat = true;
        // Cleared first thing in the response, so an error reply also unblocks further sales.
        RequestInProgress = true;
        // Sends the slot index, variant ID and car ID as strings. The index is the car's position
        // in Profile.OwnedCars from the last rebuild.
        ProfileManager.Request("sellCarAtIndex", logAsCheat, CarSlotInContext.Index.ToString(), CarSlotInContext.GetVariantId(), CarSlotInContext.CarData.CarInstance.CarID.ToString())
            .LogResponse(Topic.Cars, (response) =>
            {
                RequestInProgress = false;

                if (response.HasErrors)
                {
                    Debug.LogError(Topic.Cars, "ARG; error from server when trying to sell car at index {0}!", CarSlotInContext.Index);
                    GenericDialogBoxes.ShowGenericServerError();
                    return;
                }
                CurrencyManager.UpdateBalances(response);

                GameSparks.Core.GSData scriptData = response.ScriptData;
                ProfileManager.UpdateOwnedCars(scriptData);
				ProfileManager.UpdateActiveIndex(scriptData);

                // The context slot still holds the sold car's data, because the grid is rebuilt
                // only after this.
                AnalyticsManager.OnCarSellComplete(
                    CarSlotInContext.CarData,
                    CarPerformanceParams.VisibleClass(CarSlotInContext.CarData.CarInstance),
                    CarSlotInContext.CarData.CarInstance.Item.Rarity,
                    CarSlotInContext.CarData.SellValue.ToString());

                PopulateCarGrid();
            });
    }

    #endregion

    #region Make Payment:
    
    private void UI_MakeRepayment(MyCarsCarSlot carSlot)
	{
		CarInventoryInstance carInstance = carSlot.CarData.CarInstance;
		CarInventoryItem carItem = carInstance.Item;
		// For example, a car valued at 1234 gives 123.4, rounded up to a payment of 124.
		int paymentCost = Mathf.CeilToInt(carItem.Value.Hard * 0.1f);// Always makes the proportional payment, which is a 10% deposit.
		if(Profile.CurrentPremium >= paymentCost)
		{
			ShowMakePaymentDialog(carSlot);
		}
		else
		{
			ShowInsufficientFundsDialog("TEXT_MY_CARS_PAYMENT_INSUFFICIENT_FUNDS_DIALOG_TEXT");
		}
	}

	private void ShowMakePaymentDialog(MyCarsCarSlot carSlot)
    {
        string shortName = Language.Get(carSlot.CarData.CarInstance.Item.ShortName);
		int paymentCost = Mathf.CeilToInt(carSlot.CarData.CarInstance.Item.Value.Hard * 0.1f);// Always makes the proportional payment, which is a 10% deposit.
	    // At 90% owned, one more 10% payment completes the car, so the final-payment text is
	    // shown.
	    string text = carSlot.CarData.CarInstance.Status.PercentageOwned != 90
            ? Language.Format("TEXT_MY_CARS_PAYMENT_DIALOG_TEXT", shortName)
            : Language.Format("TEXT_MY_CARS_PAYMENT_DIALOG_FINAL_PAYMENT_TEXT", shortName);

        DialogBoxSettings settings = new DialogBoxSettings() 
        { 
            DisableAutoTranslate = true,
            Title = Language.Get("TEXT_MY_CARS_PAYMENT_DIALOG_TITLE"),
            Text = text,
            OptionToTriggerOnBackButton = 0,
            PrefabName = "DialogBox_Blank_Untranslated",
            UntranslatedAnalyticsText = "TEXT_MY_CARS_PAYMENT_DIALOG_TEXT",
        };
        
        settings.AddButton(Language.Get("TEXT_CANCEL"), () =>
        {
            AudioManager.PlaySfx(SFX.UI.Back);
        });

        settings.AddButton(Language.Get("TEXT_MY_CARS_PAYMENT_BUTTON_TEXT"), paymentCost, Currency.eType.Gold, () =>
        {
            AudioManager.PlaySfx(SFX.UI.Select);
            MakeReservedCarPayment(carSlot, paymentCost);
        });
        
        ShowDialogBox(settings);
    }

    private void ShowMakePaymentChangedDialog(MyCarsCarSlot carSlot, int newPrice)
    {
        string shortName = Language.Get(carSlot.CarData.CarInstance.Item.ShortName);
        DialogBoxSettings settings = new DialogBoxSettings() 
        { 
            DisableAutoTranslate = true,
            Title =  Language.Get("TEXT_PURCHASE_DIALOG_NEW_PRICE_TITLE"),
            Text = Language.Format("TEXT_MY_CARS_PAYMENT_PRICE_CHANGED_DIALOG_TEXT", shortName, Currency.Hard(newPrice)),
            OptionToTriggerOnBackButton = 0,
            PrefabName = "DialogBox_Blank_Untranslated",
            UntranslatedAnalyticsText = "TEXT_MY_CARS_PAYMENT_PRICE_CHANGED_DIALOG_TEXT",
        };
        
        settings.AddButton(Language.Get("TEXT_CANCEL"), () =>
        {
            AudioManager.PlaySfx(SFX.UI.Back);
        });

        // The button label is formatted with the new price. The balance is checked again when it
        // is pressed, not when the dialog opens.
        settings.AddButton(Language.Format("TEXT_MY_CARS_PAYMENT_BUTTON_TEXT", newPrice), () =>
		{
			if (Profile.CurrentPremium < newPrice) 
            {
				AudioManager.PlaySfx(SFX.UI.Select);
				ShowInsufficientFundsDialog("TEXT_MY_CARS_PAYMENT_INSUFFICIENT_FUNDS_DIALOG_TEXT");
			} 
            else 
            {
                AudioManager.PlaySfx(SFX.UI.Select);
				MakeReservedCarPayment(carSlot, newPrice);
			}
        });
        
        ShowDialogBox(settings);
    }

    private void ShowInsufficientFundsDialog(string textTag)
    {
        ShowInsufficientFundsPopup(true, textTag);
    }
    
    #endregion

    

    #region Go To Dealer:
    
    /// <summary>
    /// The scroll position is saved in the static field before this screen is removed, so the
    /// MyCarsScreen shown on return from the dealer can scroll back to it.
    /// </summary>
    private void UI_GoToDealer(MyCarsCarSlot carSlot)
	{
        InitialScrollBarPos = Scrollbar.value;
        ScreenManager.NewScreen<DealerScreen>().ReturnToScreen<MyCarsScreen>();
        ScreenManager.RemoveScreen(this);
    }
    
    #endregion

    

    #region Filter/Sort/Sell Control:
    
    /// <summary>
    /// Takes the class letter from the UI event. Pressing the same class twice clears the filter,
    /// and unknown letters are only logged.
    /// </summary>
    public void UI_FilterByClass(string carClass)
	{
		switch (carClass)
		{
			case "S":
				SetOrToggleFilter(FilterType.ClassS);
				break;
			
			case "A":
				SetOrToggleFilter(FilterType.ClassA);
				break;
			
			case "B":
				SetOrToggleFilter(FilterType.ClassB);
				break;
			
			case "C":
				SetOrToggleFilter(FilterType.ClassC);
				break;
			
			default:
				Debug.LogError(Topic.Cars, "Unknown car class {0}", carClass.Quote());
				break;
		}
	}
	
	public void UI_FilterByEligibleCars()
	{
		SetOrToggleFilter(FilterType.Event);
	}
	
	public void UI_FilterByBlueprints()
	{
		SetOrToggleFilter(FilterType.Blueprint);
	}
	
	public void UI_ToggleHiddenBlueprints()
    {
        // The filter is reapplied because hidden-blueprint visibility depends on this flag.
        ShowHiddenBlueprints = !ShowHiddenBlueprints;
        HiddenBlueprintsIcon.sprite = ShowHiddenBlueprints ? HiddenBlueprintsOnSprite : HiddenBlueprintsOffSprite;
		ApplyFilter();
	}
	
	public void UI_SwitchSort()
	{
		// Cycles in the declared order of SortType.
		Sort = EnumUtils.NextValue(Sort);
		ApplySort();
	}

    public void UI_ToggleSellMode()
    {
        InSellMode = !InSellMode;
		UpdateSellUi();
	}

    /// <summary>
    /// Records the change in the list for the blueprint's current state: hidden ones go to
    /// BlueprintsToShow and visible ones to BlueprintsToHide. For example, toggling a visible
    /// blueprint twice adds and then removes its ID, so nothing is sent.
    /// </summary>
    public void UI_ToggleHideBlueprint(MyCarsCarSlot slot)
	{
		if (slot.Type == MyCarsCarSlot.SlotType.Blueprint)
		{
			var variantId = slot.BlueprintData.CarVariant.CarVariantID;
			if (slot.BlueprintData.IsHidden)
			{
				if (BlueprintsToShow.Contains(variantId))
				{
					BlueprintsToShow.Remove(variantId);
				}
				else
				{
					BlueprintsToShow.Add(variantId);
				}
			}
			else
			{
				if (BlueprintsToHide.Contains(variantId))
				{
					BlueprintsToHide.Remove(variantId);
				}
				else
				{
					BlueprintsToHide.Add(variantId);
				}
			}

			slot.BlueprintToggleHidden(ShowHiddenBlueprints);
		}
    }
    
    #endregion
    
    /// <summary>
    /// Looks up the car through the slot's Index in Profile.OwnedCars, so the profile's car list
    /// must not have been reordered since the last rebuild.
    /// </summary>
    private void MakeReservedCarPayment(MyCarsCarSlot carSlot, int expectedPrice)
	{
		CarInventoryInstance carInstance = Profile.OwnedCars[carSlot.Index].CarInstance;
        MyCarsRequest("payment", carInstance.Item.CarVariantID, carInstance.CarID, expectedPrice, (response) =>
        {
            if (response.HasErrors)
            {
                return;
            }

            GameSparks.Core.GSData data = response.ScriptData;
            // A price change stops here and offers the new price. Nothing in the profile is
            // updated on this path.
            if(data.ContainsKey("newPrice"))
            {
                var newPrice = data.GetInt("newPrice") ?? 0;
                ShowMakePaymentChangedDialog(carSlot, newPrice);
                return;
            }
            
            int? percentageOwned = data.GetInt("percentageOwned");
            int? removalTime = data.GetInt("removalTime");
            // Both values are required. Otherwise the error is logged and the local car keeps its
            // old state.
            if (!percentageOwned.HasValue || !removalTime.HasValue)
            {
                Debug.LogError(Topic.Cars, "Failed to extract all the necessary data from the MyCarsScreen payment response");
                return;
            }

            carInstance.Status.PercentageOwned = percentageOwned.Value;
            carInstance.Timers.GhostCarRemovalTime = removalTime.Value;
            Profile.Save();
            PopulateCarGrid();

            CarInventoryItem carItem = carInstance.Item;
            CarStatus carStatus = carInstance.Status;
            AnalyticsManager.OnCarPurchaseReserve(
                carItem.ModelData.Class,
                carItem.CarVariantID,
                carItem.Rarity,
                carItem.Value.Hard.ToString(),
                carStatus.PercentageOwned
            );

            if (carStatus.PercentageOwned == 100)
            {
                AnalyticsManager.OnCarPurchaseComplete(
                    carItem.ModelData.Class,
                    carItem.CarVariantID,
                    carItem.Rarity,
                    carItem.Value.Hard.ToString(),
                    true
                );
            }

            // A fully paid car has its reservation notifications cancelled; otherwise they are set
            // up for the updated removal time.
            if (carStatus.PercentageOwned == 100)
            {
                HutchSingleton<NotificationsManager>.Get.CancelCarReservationNotifications(carInstance);
            }
            else
            {
                HutchSingleton<NotificationsManager>.Get.SetupCarReservationNotifications(carInstance);
            }
        });
	}

    /// <summary>
    /// Shared sender for the "purchaseSlot" and "payment" messages. Null variant and car IDs are
    /// sent as an empty string and 0.
    /// </summary>
    private void MyCarsRequest(string messageType, string variantId, int? carId, int expectedPrice, Action<GameSparks.Api.Responses.LogEventResponse> callback)
    {
        new GameSparks.Api.Requests.LogEventRequest().SetEventKey("MyCarsHandler_v00_21_00")
            .SetEventAttribute("messageType", messageType)
            .SetEventAttribute("variantId", variantId ?? string.Empty)
            .SetEventAttribute("carId", carId ?? 0)// data.GetInt("cardId") returns null for return values that are not a number, like e.g. "NULL", so we make sure never to SEND null.
            .SetEventAttribute("expectedPrice", expectedPrice)
            .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.MyCars_Handler)
            .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.MyCars_Handler)
            .LogResponse(Topic.Cars, ResponseFlags.ShowOverlay, (response) =>
            {
                // On errors the callback is never invoked. On success balances are updated from
                // the reply before the callback runs.
                if (response.HasErrors)
                {
                    Debug.LogError(Topic.Cars, "Error during a MyCars request! Full error JSON: {0}", response.Errors.JSON);
                    return;
                }
                
                CurrencyManager.UpdateBalances(response.ScriptData);
                if (callback != null)
                {
                    callback(response);
                }
            });
    }
}
