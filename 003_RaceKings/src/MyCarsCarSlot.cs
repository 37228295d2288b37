/*
 * Drives one tile on the owned-cars screen. The tile can show a car, an empty or buyable slot, a
 * car on deposit, or a blueprint in progress. The owner sets the public fields first, calls
 * SetFadeDelay and then Initialise, which fills the tile for its SlotType and hooks up the
 * action-button callbacks. LoadCarSnapshot asks CarPhotoStudio for a picture, and
 * UpdateCarSnapshot receives it; DeleteCarSnapshot frees it so it can be loaded again. The private
 * snapshot status stops duplicate requests and frees. UI_SlotSelected and BlueprintToggleHidden
 * write to the shared PlayerProfile and save it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MyCarsCarSlot : MonoBehaviour
{
    /// <summary>
    /// Selects which groups, texts and buttons Initialise shows; Template (and its alias) falls to
    /// Initialise's default branch, which only logs a warning.
    /// </summary>
    public enum SlotType
    {
        Template,
        Empty,
        Normal,
        Ghost,
        Purchasable,
        Deposit,
        Blueprint,
        /// <summary>
        /// Shares Template's value, so a switch or comparison cannot tell the two apart.
        /// </summary>
        LevelUpTemplate = Template
    }
    public  Car                CarData;
    /// <summary>
    /// Position in Profile.OwnedCars; UI_SlotSelected ignores values below zero or past the end, so
    /// the default -1 never changes the active car.
    /// </summary>
    public int Index = -1;
    public SlotType Type = SlotType.Template;
    public Button SlotButton;
    public Action<MyCarsCarSlot> ActionButtonCallback;
    public Action<MyCarsCarSlot> ActionButton2Callback;
    /// <summary>
    /// Hard-currency price shown on Ghost and Purchasable tiles; Update also compares it with the
    /// player's cash for Ghost tiles.
    /// </summary>
    public int SlotCost = 10000;
    public CarBlueprintData BlueprintData;
    
    [SerializeField] private GameObject CarInfoGroup;
    [SerializeField] private Text CarName;
    [SerializeField] private Text CarClass;
    [SerializeField] private Image CarClassBackground;
    [SerializeField] private Image CarClassBorder;
    [SerializeField] private RarityPanel CarRarity;

    [SerializeField] private Image CarImage;
    [SerializeField] private Image ManufacturerLogo;
    [SerializeField] private Image Background;

    [SerializeField] private GameObject DepositSlotGroup;
    [SerializeField] private Text      DepositPercentagePaidText;
    
    [SerializeField] private GameObject BlueprintSlotGroup;

    public           GameObject ActionButtonGroup;
    [SerializeField] private TimerDisplay ActionButtonExpiryTimer;
    [SerializeField] private Text         ActionButtonTopText;
    [SerializeField] private Button       ActionButton;
    [SerializeField] private Text         ActionButtonText;
    [SerializeField] private Text         ActionButtonBottomText;
    [SerializeField] private Button       ActionButton2;
    [SerializeField] private Text         ActionButton2Text;
    
    [SerializeField] private GameObject BlueprintStatusGroup;
    [SerializeField] private Text       BlueprintCountText;

    public           GameObject SellButtonGroup;
    [SerializeField] private Button     SellButton;
    [SerializeField] private Text       SellButtonText;
    [SerializeField] private Text       SellButtonButtonText;
    
    [SerializeField] private GameObject UpBgdBase;
    [SerializeField] private GameObject UpBgdPP;
    [SerializeField] private GameObject UpBgdTP;
    [SerializeField] private GameObject UpgProgressBarGroup;
    [SerializeField] private Image      UpgProgressBar;
    [SerializeField] private Color      PPColor;
    [SerializeField] private Color      TPColor;
    
    /// <summary>
    /// Pips in the base upgrade track, used both as the bar total and as the per-pack offset
    /// removed in Initialise.
    /// </summary>
    private int TotalPipsInBaseBack = 32;
    /// <summary>
    /// Bar total once more than one pack is fitted.
    /// </summary>
    private int TotalPipsInTP = 6;
    /// <summary>
    /// Bar x-scale at a full bar, so a ratio of 1 gives localScale.x of 5 by default.
    /// </summary>
    [SerializeField] private float PipScale = 5f;

    private PlayerProfile Profile;
    /// <summary>
    /// Texture owned by this slot after a successful snapshot; destroyed in DeleteCarSnapshot and
    /// OnDestroy.
    /// </summary>
    private Texture2D CarSnapshotTexture;
    private Fader     Fader;
    /// <summary>
    /// Seconds Initialise waits before fading the tile in; set only through SetFadeDelay.
    /// </summary>
    private float     FadeDelay;

    public UnityEngine.UI.Button.ButtonClickedEvent onClick
    {
        // Checks SlotButton first, then ActionButton, and returns the onClick of the first one
        // that passes ActiveAndInteractable; null when neither passes.
        get
        {
            foreach (var button in new[] { SlotButton, ActionButton })
                if (button.ActiveAndInteractable())
                    return button.onClick;

            return null;
        }
    }

    private eSnapshotStatus SnapshotStatus
    {
        get { return _snapshotStatus; }
        // The setter reads the variant of the slot's car or blueprint before storing, so that data
        // must be assigned before any status change.
        set
        {
            string carVariantId = Type == SlotType.Blueprint
                                      ? BlueprintData.CarVariant.CarVariantID
                                      : CarData.CarInstance.Item.CarVariantID;

            _snapshotStatus = value;
        }
    }

    private eSnapshotStatus _snapshotStatus;

    /// <summary>
    /// True only before a load request and again after DeleteCarSnapshot, so callers can tell which
    /// tiles need a LoadCarSnapshot.
    /// </summary>
    public bool SnapshotUnloaded
    {
        get { return SnapshotStatus == eSnapshotStatus.Unloaded; }
    }

    /// <summary>
    /// Requests a medium snapshot from the MyCars camera setup; the picture arrives in
    /// UpdateCarSnapshot, which marks the status Loaded. The comparison relies on the enum order
    /// Unloaded &lt; Loading &lt; Loaded.
    /// </summary>
    public void LoadCarSnapshot(float baseCellWidth, float baseCellHeight)
    {
        // Skip if Snapshot is current Loading/Loaded
        if (SnapshotStatus > eSnapshotStatus.Unloaded)
            return;

        // Check for Blueprint Slot Type
        if (Type == SlotType.Blueprint && BlueprintData == null)
            return;

        // Default check for other Slot Types
        if (Type != SlotType.Blueprint && CarData == null)
            return;

        // Set before the request so calls made while the render is pending return at the first
        // check instead of queuing a duplicate.
        SnapshotStatus = eSnapshotStatus.Loading;

        CarPhotoStudio.RequestSnapshot(CarPhotoStudio.eSnapshotSize.Medium,
                                       GetVariantId(),
                                       CarPhotoStudio.eRenderCameras.MyCarsCameraSetup,
                                       UpdateCarSnapshot);
    }

	/// <summary>
	/// Uses the same size, variant and camera as LoadCarSnapshot; if one call changes, the other
	/// must change with it, or the cache check reports on a different image.
	/// </summary>
	public bool SnapshotIsCached(float baseCellWidth, float baseCellHeight, float scaleFactor)
	{ return CarPhotoStudio.Instance.SnapshotIsCached(CarPhotoStudio.eSnapshotSize.Medium, 
	                                                  GetVariantId(), 
	                                                  CarPhotoStudio.eRenderCameras.MyCarsCameraSetup);
	}

    /// <summary>
    /// Unload the snapshot (used after clearing a slot of a car or blueprint)
    /// </summary>
    public void DeleteCarSnapshot()
    {
        // Only a finished load (success or failure) is unloaded; a pending load is left to
        // complete.
        if (SnapshotStatus < eSnapshotStatus.Loaded)
            return;

        if (Type == SlotType.Blueprint && BlueprintData == null)
            return;

        // Default check for other Slot Types
        if (Type != SlotType.Blueprint && CarData == null)
            return;

        var carVariantId = Type == SlotType.Blueprint
                               ? BlueprintData.CarVariant.CarVariantID
                               : CarData.CarInstance.Item.CarVariantID;

        // Cancels any queued render for this variant before the texture is freed.
        CarPhotoStudio.CancelSnapshot(carVariantId);

        // Frees the texture this slot took ownership of in UpdateCarSnapshot.
        Destroy(CarSnapshotTexture);

        // Run Memory Cleanup if we're not currently loading a car or doing a render request
        if (!CarLoader.GetCarLoading(CarLoader.eSlot.Player) &&
            !CarLoader.GetCarLoading(CarLoader.eSlot.Opponent) &&
            !CarLoader.GetCarLoading(CarLoader.eSlot.PhotoStudio) &&
            !CarPhotoStudio.HasRenderRequests())
        {
            // Background cleanup runs only when no car is loading in the Player, Opponent or
            // PhotoStudio slots and the studio has no queued renders.
            MemoryCleanupManager.StartBackgroundCleanup("MyCarsCarSlot.DeleteCarSnapshot()");
        }

        // Makes the image invisible while it keeps its old sprite.
        CarImage.color = Color.clear;

        // Returning to Unloaded lets a later LoadCarSnapshot request the picture again.
        SnapshotStatus = eSnapshotStatus.Unloaded;
    }

    /// <summary>
    /// Must run before Initialise, which starts the fade on the Fader fetched here; the tile starts
    /// fully transparent.
    /// </summary>
    public void SetFadeDelay(float delay)
    {
        Fader = gameObject.GetComponent<Fader>();
        Fader.SetAlpha(0.0f);
        FadeDelay = delay;
    }

    /// <summary>
    /// Shows and hides child groups and fills texts for the current Type, then wires callbacks and
    /// fades in. Type and the matching CarData or BlueprintData must be set beforehand; Empty and
    /// Purchasable read neither.
    /// </summary>
    public void Initialise()
    {
        // convenient
        Profile = ProfileManager.PlayerProfile;
        // Hidden for every type, then turned back on only in the Normal branch.
        UpgProgressBarGroup.SetActive(false);

        switch (Type)
        {
            case SlotType.Empty:
            {
                gameObject.name = "Empty Slot";

                CarInfoGroup.SetActive(false);
                DepositSlotGroup.SetActive(false);
                BlueprintSlotGroup.SetActive(false);

                ActionButtonGroup.SetActive(true);
                ActionButtonTopText.gameObject.SetActive(false);
                ActionButtonExpiryTimer.gameObject.SetActive(false);
                ActionButtonText.text = Language.Get("TEXT_MY_CARS_SCREEN_BUY_CAR").ToUpper();
                ActionButtonBottomText.gameObject.SetActive(false);
                ActionButton2.gameObject.SetActive(false);
            }
                break;
            case SlotType.Normal:
            {
                // Object name uses the short name and the model class, which eases finding the
                // tile in the hierarchy.
                gameObject.name =
                    string.Format("{0}: {1}", CarData.CarInstance.Item.ShortName,
                                  CarData.CarInstance.Item.ModelData.Class);
                CarInfoGroup.SetActive(true);
                DepositSlotGroup.SetActive(false);
                BlueprintSlotGroup.SetActive(false);
                ActionButtonGroup.SetActive(false);
                ActionButton2.gameObject.SetActive(false);
                // Passes false, so the full name is shown as stored rather than looked up as a
                // text key.
                SetupCarInfo(CarData.CarInstance.Item.FullName,
                             CarPerformanceParams.VisibleClass(CarData.CarInstance), false);
                SetupRarityDisplay(CarData.CarInstance.Item.Rarity);

                SellButtonText.text = Language.Get("TEXT_MY_CARS_SCREEN_SELL_CAR_TEXT");

                // Sell price is shown in hard currency from CarData.SellValue.
                SellButtonButtonText.text = Currency.Hard(CarData.SellValue);

                // get upgrade status
                CarUpgradeStatus upgradeStatus = CarData.CarInstance.Status.CarUpgradeStatus;

                // show correct background
                UpBgdBase.SetActive(upgradeStatus.PackFitted == 0);
                // Exactly one of the three backgrounds is active: 0 packs base, 1 pack PP, more
                // than 1 TP.
                UpBgdPP.SetActive(upgradeStatus.PackFitted == 1);
                UpBgdTP.SetActive((upgradeStatus.PackFitted > 1));

                UpgProgressBarGroup.SetActive(true);

                // find colour & number of pips
                Color tempColour = upgradeStatus.PackFitted == 1 ? PPColor : (upgradeStatus.PackFitted > 1 ? TPColor : Color.white);
                // The bar colour follows the same split: white with no pack, PPColor with one,
                // TPColor with more.
                var numPips = upgradeStatus.GetNumUpgradePips();
                // Bar length is the remaining pips over the current track total. With one pack and
                // 49 pips, 49 − 33 = 16, and 16 / 32 = 0.5, which gives x-scale 2.5. With two
                // packs and 69 pips, 69 − 66 = 3, and 3 / 6 = 0.5, again 2.5.
                var numPipsTotal = upgradeStatus.PackFitted > 1 ? TotalPipsInTP : TotalPipsInBaseBack;

                // if going to tp, remove 2 rows of back pips (i.e. 2*32 pips)
                if(upgradeStatus.PackFitted > 1)
                {
                    //accomodate for the free starter pip
                    numPips -= 2 * (TotalPipsInBaseBack + 1);
                }
                // if going to pp, remove bottom row of back pips (i.e. half of total back pips)
                else if(upgradeStatus.PackFitted == 1)
                {
                    //accomodate for the free starter pip
                    numPips -= (TotalPipsInBaseBack + 1);
                }

                // calculate bar scale
                float ratio = (float)numPips / (float)numPipsTotal;

                // scale bar
                UpgProgressBar.transform.localScale = new Vector3(ratio * PipScale, 1f, 1f);
                // The colour is applied after the scale; both belong to the pack state read above.
                UpgProgressBar.color                = tempColour;
            }
                break;
            case SlotType.Ghost:
            {
                // Ghost tiles show the car with a Buy Slot button priced at SlotCost; Update
                // enables that button only while the player's cash covers the price.
                gameObject.name = string.Format("(Ghost) {0}: {1}",
                                                CarData.CarInstance.Item.ShortName,
                                                CarData.CarInstance.Item.ModelData.Class);
                CarInfoGroup.SetActive(true);
                DepositSlotGroup.SetActive(false);
                BlueprintSlotGroup.SetActive(false);
                ActionButtonGroup.SetActive(true);

                SetupCarInfo(CarData.CarInstance.Item.FullName,
                             CarPerformanceParams.VisibleClass(CarData.CarInstance), false);
                SetupRarityDisplay(CarData.CarInstance.Item.Rarity);

                ActionButtonTopText.gameObject.SetActive(false);
                ActionButtonExpiryTimer.gameObject.SetActive(false);

                ActionButtonText.text = Language.Get("TEXT_MY_CARS_SCREEN_BUY_SLOT").ToUpper();
                // ActionButtonBottomText is not hidden here, so the price stays visible under the
                // button.
                ActionButtonBottomText.text = Currency.Hard(SlotCost);
                ActionButton2.gameObject.SetActive(false);

                SellButtonText.text = Language.Get("TEXT_MY_CARS_SCREEN_SELL_CAR_TEXT");

                SellButtonButtonText.text = Currency.Hard(CarData.SellValue);
            }
                break;
            case SlotType.Purchasable:
            {
                // Same layout as Empty, except the button buys a slot and shows SlotCost below it.
                gameObject.name = "Purchasable Slot";
                CarInfoGroup.SetActive(false);
                DepositSlotGroup.SetActive(false);
                BlueprintSlotGroup.SetActive(false);

                ActionButtonGroup.SetActive(true);
                ActionButtonTopText.gameObject.SetActive(false);
                ActionButtonExpiryTimer.gameObject.SetActive(false);
                ActionButtonText.text = Language.Get("TEXT_MY_CARS_SCREEN_BUY_SLOT").ToUpper();
                ActionButtonBottomText.text = Currency.Hard(SlotCost);
                ActionButton2.gameObject.SetActive(false);
            }
                break;
            case SlotType.Deposit:
            {
                // Unlike the other car types, the name uses the visible performance class rather
                // than the model class.
                gameObject.name = string.Format("(Deposit) {0}: {1}",
                                                CarData.CarInstance.Item.ShortName,
                                                CarPerformanceParams.VisibleClass(CarData.CarInstance));
                CarInfoGroup.SetActive(true);
                DepositSlotGroup.SetActive(true);
                BlueprintSlotGroup.SetActive(false);
                ActionButtonGroup.SetActive(true);

                SetupCarInfo(CarData.CarInstance.Item.FullName,
                             CarPerformanceParams.VisibleClass(CarData.CarInstance), false);
                SetupRarityDisplay(CarData.CarInstance.Item.Rarity);

                // PercentageOwned is rounded to the nearest whole percent for display.
                DepositPercentagePaidText.text = Mathf.RoundToInt((float)CarData.CarInstance.Status.PercentageOwned) +
                                                 "%";

                // Next payment is a tenth of the car's hard value, rounded up: a value of 155
                // gives 15.5, shown as 16.
                int amountToPay = Mathf.CeilToInt(CarData.CarInstance.Item.Value.Hard * 0.1f);

                ActionButtonTopText.gameObject.SetActive(false);
                ActionButtonExpiryTimer.gameObject.SetActive(true);
                // The countdown ends at the ghost removal time; once it reports Finished, Update
                // disables the pay button.
                ActionButtonExpiryTimer.SetEnd(CarData.CarInstance.Timers.GhostCarRemovalTime);
                ActionButtonText.text = Language.Format("TEXT_MY_CARS_SCREEN_PAY_NEXT").ToUpper();
                ActionButtonBottomText.text = Currency.Hard(amountToPay);
                ActionButton2.gameObject.SetActive(false);
            }
                break;
            case SlotType.Blueprint:
            {
                // Name shows the variant and the collected and required piece counts, such as
                // 3/10.
                gameObject.name = string.Format("(Blueprint) {0}: {1}/{2}",
                                                BlueprintData.CarVariant.CarVariantID,
                                                BlueprintData.Pieces,
                                                BlueprintData.PiecesRequired);
                CarInfoGroup.SetActive(true);
                DepositSlotGroup.SetActive(false);
                BlueprintSlotGroup.SetActive(true);
                ActionButtonGroup.SetActive(true);
                // Blueprint tiles use a fixed blue background in place of the prefab's colour.
                Background.color = new Color(0.0f, 0.63f, 1.0f);

                SetupCarInfo(BlueprintData.CarVariant.FullName, BlueprintData.CarVariant.ModelData.Class, false);
                SetupRarityDisplay(BlueprintData.CarVariant.Rarity);

                ActionButtonTopText.gameObject.SetActive(false);
                ActionButtonExpiryTimer.gameObject.SetActive(false);
                ActionButtonBottomText.gameObject.SetActive(false);

                ActionButtonText.text = Language.Get("TEXT_BUY");
                // The second button's label shows the action a press would take: Show while
                // hidden, Hide while visible.
                ActionButton2Text.text = Language.Get(BlueprintData.IsHidden
                                                          ? "TEXT_MY_CARS_SHOW"
                                                          : "TEXT_MY_CARS_HIDE");

                BlueprintCountText.text = string.Format("{0}/{1}", BlueprintData.Pieces, BlueprintData.PiecesRequired);

                // The tile's own button is hidden, so only the action buttons respond; onClick
                // then falls back to ActionButton.
                SlotButton.gameObject.SetActive(false);
            }
                break;
            default:
            {
                // Reached for Template, and LevelUpTemplate with it; the tile keeps its prefab
                // state except for the shared steps below.
                Debug.LogWarning("WAT; the slot type \"{0}\" was unhandled!", Type);
            }
                break;
        }

        // Each Initialise call adds another listener, so calling it twice would invoke the
        // callback twice per click.
        if (ActionButtonCallback != null)
        {
            // The lambda reads ActionButtonCallback when clicked, not when added, so a later
            // reassignment changes what runs.
            ActionButton.onClick.AddListener(() =>
            {
                ActionButtonCallback.Invoke(this);
            });
        }

        if (ActionButton2Callback != null)
        {
            ActionButton2.onClick.AddListener(() =>
            {
                ActionButton2Callback.Invoke(this);
            });
        }

        // The logo stays hidden until UpdateCarSnapshot loads a badge.
        ManufacturerLogo.gameObject.SetActive(false);
        // Fades to full alpha after the delay stored by SetFadeDelay.
        Fader.StartFadeWithCoroutineHelper(1.0f, FadeDelay);
    }
    
    /// <summary>
    /// The class is uppercased once for the label and once for the colour lookup, so GetClassColour
    /// always receives the uppercase form.
    /// </summary>
    private void SetupCarInfo(string carName, string carClass, bool translateCarName = true)
    {
        CarName.text = translateCarName ? Language.Get(carName) : carName;
        CarClass.text = carClass.ToUpper();
        SetAccentColour(carClass.ToUpper());
    }

    /// <summary>
    /// Forwards the rarity string unchanged to the rarity panel.
    /// </summary>
    private void SetupRarityDisplay(string rarity)
    {
        CarRarity.SetRating(rarity);
    }

    /// <summary>
    /// Blueprint tiles read the blueprint's variant, and every other type reads the owned car's;
    /// the matching data must be set.
    /// </summary>
    public string GetVariantId()
    {
        return (Type == SlotType.Blueprint
            ? BlueprintData.CarVariant.CarVariantID
            : CarData.CarInstance.Item.CarVariantID);
    }

    /// <summary>
    /// Callback given to CarPhotoStudio.RequestSnapshot. It may arrive after the tile is destroyed,
    /// and it marks the status Loaded on every path.
    /// </summary>
    public void UpdateCarSnapshot(bool success, Texture2D snapshot)
    {
        // Unity's overloaded equality makes a destroyed component equal null, so UI work is
        // skipped when the slot was destroyed before the render finished.
        if (this != null)
        {
            if (success && snapshot != null)
            {
                // Ownership of the texture passes to this slot; DeleteCarSnapshot or OnDestroy
                // frees it.
                CarSnapshotTexture = snapshot;

                // The sprite covers the whole texture, keeps the image's pivot and uses 100 pixels
                // per unit.
                CarImage.sprite = Sprite.Create(CarSnapshotTexture,
                    new Rect(0,
                                0,
                                CarSnapshotTexture.width,
                                CarSnapshotTexture.height),
                    CarImage.rectTransform.pivot,
                    100f,
                    0,
                    SpriteMeshType.FullRect);

                // Every medium render is sized against a 400-unit tile width. If
                // MediumRenderSize.x were 800, an 800×400 texture would be sized to 400×200.
                const float kCarScreenDefaultWidth = 400;

                // render cameras add some margin, this margin lets us resize more consistently
                float scale = kCarScreenDefaultWidth / CarPhotoStudio.MediumRenderSize.x;

                CarImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,
                    CarSnapshotTexture.width * scale);

                CarImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
                     CarSnapshotTexture.height * scale);
                
                // Undoes the clear colour set by DeleteCarSnapshot.
                CarImage.color = Color.white;
                CarImage.gameObject.SetActive(true);

                // The badge comes from the blueprint's model for blueprint tiles and from the
                // owned car's model for all others.
                if (Type == SlotType.Blueprint)
                {
                    UpdateManufacturerLogo(BlueprintData.CarVariant.ModelData.Manufacturer);
                }
                else
                {
                    UpdateManufacturerLogo(CarData.CarInstance.Item.ModelData.Manufacturer);
                }
            }
            else
            {
                // A failed render or a null texture hides the picture, yet the status is still set
                // to Loaded below.
                CarImage.gameObject.SetActive(false);
            }
        }

        // Set outside the null check, so a failed or late result still blocks further
        // LoadCarSnapshot calls until DeleteCarSnapshot resets it.
        SnapshotStatus = eSnapshotStatus.Loaded;
    }

    /// <summary>
    /// Declaration order matters: LoadCarSnapshot and DeleteCarSnapshot compare these values with
    /// &lt; and &gt;.
    /// </summary>
    private enum eSnapshotStatus
    {
        Unloaded,
        Loading,
        Loaded,
    }
    
    private void UpdateManufacturerLogo(string manufacturer)
    {
        // The manufacturer is lowercased into the resource path, so "Foo" looks up
        // Manufacturers/Badges/foo_badge.
        string path = "Manufacturers/Badges/{0}_badge".Args(manufacturer.ToLower());
        var    logoSprite = Resources.Load<Sprite>(path);

        // The logo is shown only when the sprite exists.
        if (logoSprite != null)
        {
            ManufacturerLogo.sprite = logoSprite;

            ManufacturerLogo.gameObject.SetActive(true);
        }
        else
        {
            // A missing badge is logged, and the logo stays hidden as Initialise left it.
            Debug.LogError("Failed to load Sprite resource {0}", path.Quote());
        }
    }

    /// <summary>
    /// Switch the variable showing whether a Blueprint is hidden or not
    /// </summary>
    /// <param name="showHiddenBlueprints"></param>
    public void BlueprintToggleHidden(bool showHiddenBlueprints)
    {
        // Only blueprint tiles can be hidden; other types return without change.
        if (Type != SlotType.Blueprint)
            return;

        var carVariantId = BlueprintData.CarVariant.CarVariantID;

        // Flips the current state, so each call alternates hidden and shown.
        var newState = !BlueprintData.IsHidden;

        BlueprintData.IsHidden = newState;

        // A newly hidden tile stays active only when the screen is showing hidden blueprints.
        gameObject.SetActive(!newState || showHiddenBlueprints);

        ActionButton2Text.text = Language.Get(BlueprintData.IsHidden
                                                  ? "TEXT_MY_CARS_SHOW"
                                                  : "TEXT_MY_CARS_HIDE");

        // The new state is copied to the profile's blueprint entry with the same variant id and
        // saved.
        var playerBlueprint = Profile.BlueprintPieces.Find(blueprint => blueprint.CarVariant.CarVariantID == carVariantId);

        // If the profile has no matching blueprint, nothing is saved and the change lasts only for
        // this tile.
        if (playerBlueprint != null)
        {
            playerBlueprint.IsHidden = newState;

            Profile.Save();
        }
    }

    /// <summary>
    /// False when no timer is assigned, so only a real, finished countdown counts.
    /// </summary>
    public bool TimerFinished()
    {
        return ActionButtonExpiryTimer != null && ActionButtonExpiryTimer.Finished == true;
    }

    /// <summary>
    /// Runs every frame to keep the action button's interactable state current.
    /// </summary>
    private void Update()
    {
        // A Ghost tile's Buy Slot button is enabled again as soon as cash reaches SlotCost.
        if (Type == SlotType.Ghost)
        {
            if (ActionButton != null)
                ActionButton.interactable = Profile.CurrentCash >= SlotCost;
        }

        // A Deposit tile's button is only ever disabled here, never re-enabled.
        if (Type == SlotType.Deposit)
        {
            if (ActionButton != null)
            {
                // disable the button once timer finished
                if (ActionButtonExpiryTimer.Finished)
                {
                    ActionButton.interactable = false;
                }
            }
        }
    }

    /// <summary>
    /// Frees any snapshot texture still held when the tile is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        Destroy(CarSnapshotTexture);
    }
    
    /// <summary>
    /// Background and border take the same class colour; Initialise passes the class uppercased.
    /// </summary>
    public void SetAccentColour(string carClass)
    {
        CarClassBackground.color = Colours.GetClassColour(carClass);
        CarClassBorder.color     = Colours.GetClassColour(carClass);
    }

    /// <summary>
    /// Makes the chosen owned car active unless it already is, then pops the screen. Out-of-range
    /// indices and the active car only pop. When the change would cost an edge, a dialog asks
    /// first, and the swap and pop wait for its confirm callback.
    /// </summary>
    public void UI_SlotSelected()
    {
        // only change car state if we've selected a new one
        if(Profile.ActiveCarIndex != Index && Index >= 0 &&
           Index < Profile.OwnedCars.Count)
        {
            // A null entry in OwnedCars skips the edge check, and the car is still changed below.
            Car car = Profile.OwnedCars[Index];
            if(car != null)
            {
                CarInventoryInstance carInv = car.CarInstance;
                RaceEvent raceEvent = RaceEventManager.CurrentRaceEvent;
                // A non-empty result names the race event whose edge would be lost by switching to
                // this car for the current event.
                string edgeRaceEventTagEvicted = Profile.WouldRaceEventChangeRemoveEdge(carInv, raceEvent);
                if(!string.IsNullOrEmpty(edgeRaceEventTagEvicted))
                {
                    RaceEvent edgeRaceEvent = RaceEventManager.FindRaceEventFromName(edgeRaceEventTagEvicted);

                    // If that event cannot be found, its name is left empty in the dialog text.
                    string edgeRaceEventName = edgeRaceEvent != null ? Language.Get(edgeRaceEvent.LocalisedTextTag) : string.Empty;
                    string label = Language.Format("TEXT_LOSE_EDGE_DIALOG_BODY_MY_CARS", carInv.Item.FullName, Language.Get(raceEvent.LocalisedTextTag), edgeRaceEventName);
                    
                    // trigger an alert
                    EventTile.ShowWillLoseEdgeDialog(label, () =>
                    {
                        // On confirm, the car change is made first, and the screen is popped one
                        // frame later.
                        ChangeCar();

                        DeferredAction.InvokeNextFrame(() =>
                        {
                            ScreenManager.PopScreen(true);
                        });
                    });
                    // Returns so the screen is not popped while the dialog is open; the confirm
                    // callback does the pop instead.
                    return;
                }
            }
            // Reached when no edge would be lost.
            ChangeCar();
        }

        // return to tab screen without transitioning back to event lobby (or launcher)
        ScreenManager.PopScreen(true);
    }

    /// <summary>
    /// Sets the active car, reports it to the server and saves the profile.
    /// </summary>
    private void ChangeCar()
    {
        // The request below reads ActiveCarIndex after this call, so it sends the index the
        // profile now holds.
        Profile.SetActiveCarIndex(Index);
        
        // log to GS
        ProfileManager.Request("setActiveIndex", false, Profile.ActiveCarIndex.ToString()).LogResponse(Topic.CAR_MANUAL_CHANGE, ResponseFlags.AllowEmpty, null);
        
        // Saved after the request is sent, so the local profile keeps the new index whatever the
        // response.
        Profile.Save();
    }
}
