/*
 * Binds one dealer car's inventory data to a showroom slot's labels, colours, timers and snapshot
 * image, then swaps the timers over each frame once expiry passes. Initialise sets CarData, which
 * HasExpiryTime and the debug panel read, and fills TimeToRefresh. A car with an expiry time shows
 * either a countdown to expiry, or, once bought or expired, a label with a countdown to refresh.
 * Snapshots arrive asynchronously through GetCarSnapshot into UpdateCarSnapshot. The slot owns the
 * texture it keeps and destroys it on replacement and in OnDestroy.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps track of a car that will be in the Garage showroom, and makes sure the UI is updated correctly.
/// </summary>
[DebuggableClass(DebugPanelFlags.None)]
public class CarDealerCarSlot : MonoBehaviour {

    public GameObject Group;
    public CarInventoryInstance CarData;
    /// <summary>
    /// Must be assigned before Initialise runs, because the click listener is only added if this is
    /// set at that point.
    /// </summary>
    public Action<CarDealerCarSlot> ActionButtonCallback;
    public Image CarImage;
    public Button ActionButton;
    public TimerDisplay CarExpiryDisplay;
    public TimerDisplay CarRefreshDisplay;
    public int Index;
    public bool ForceNewSelected = false;
    public bool Sold = false;

    [SerializeField] private CarDealerCarTag CarTag = null;
    [SerializeField] private Image ClockIcon = null;
    [SerializeField] private Image TimerLozenge = null;
    [SerializeField] private Text RemainingCarCount = null;

    [SerializeField] private GameObject VIPExclusiveDisplay = null;
    [SerializeField] private Image RarityBorder = null;
    [SerializeField] private Text Purchased;

    private Texture2D CarSnapshotTexture = null;
    public bool DeferredReplacement = false;


    public void Initialise(CarInventoryInstance newCar, int index) {

        this.Sold = false;

        this.CarData = newCar;
        this.Index = index;

        this.CarTag.CarName.text = Language.Get(newCar.Item.ModelData.ManufacturerName) + " " + Language.Get(newCar.Item.ShortName);
        this.CarTag.CarClassText.text = CarPerformanceParams.VisibleClass(newCar);
        this.CarTag.UpdateManufacturersBadge(newCar.Item.ModelData.Manufacturer);

        this.CarTag.SetRarityAndVariantName(newCar.Item.Rarity);

        if (this.ClockIcon != null) {
            this.ClockIcon.gameObject.SetActive(CarData.Item.DealerSettings.HasDealerExpiryTime);
        }

        if (this.TimerLozenge != null) {
            this.TimerLozenge.gameObject.SetActive(CarData.Item.DealerSettings.HasDealerExpiryTime);
        }

        RemainingCarCount.gameObject.SetActive(false);
        if (CarData.Item.DealerSettings.HasDealerExpiryTime) {

            // A non-zero purchase time means the car was bought, so refresh counts from the
            // purchase: bought at unix 1000 with DealerTimeToRefresh 3600 gives a refresh
            // countdown ending at 4600.
            if (CarData.Item.DealerSettings.DealerPurchaseTime > 0) {
                this.Purchased.text = Language.Get("TEXT_DEALER_SCREEN_PURCHASED").ToUpper();
                this.Purchased.gameObject.SetActive(true);
                this.CarExpiryDisplay.gameObject.SetActive(false);
                this.TimeToRefresh = DateTimeExtensions.FromUnixTimestamp(CarData.Item.DealerSettings.DealerPurchaseTime + CarData.Item.DealerSettings.DealerTimeToRefresh);
                this.CarRefreshDisplay.SetEnd(this.TimeToRefresh);
                this.CarRefreshDisplay.SetActive(true);
            }
            else {
                this.Purchased.text = Language.Get("TEXT_TIMER_OVER").ToUpper();
                this.Purchased.gameObject.SetActive(false);
                this.CarExpiryDisplay.SetEnd(DateTimeExtensions.FromUnixTimestamp(CarData.Item.DealerSettings.CarDealerExpiryTime));
                this.CarExpiryDisplay.gameObject.SetActive(true);
                // When not bought, refresh counts from the expiry time instead. The refresh
                // display is armed here but stays hidden until Update sees the expiry timer
                // finish.
                this.TimeToRefresh = DateTimeExtensions.FromUnixTimestamp(CarData.Item.DealerSettings.CarDealerExpiryTime + CarData.Item.DealerSettings.DealerTimeToRefresh);
                this.CarRefreshDisplay.SetEnd(this.TimeToRefresh);
                this.CarRefreshDisplay.gameObject.SetActive(false);
            }
        }
        else {
            this.CarExpiryDisplay.gameObject.SetActive(false);
            this.CarRefreshDisplay.gameObject.SetActive(false);
        }

        // The class colour is looked up from the class text set earlier in this method, so this
        // must come after that text is assigned.
        Color classColour = Colours.GetClassColour(this.CarTag.CarClassText.text);
        this.CarTag.CarClassPanel.color = classColour;

        Color rarityColour = Colours.GetRarityColour(newCar.Item.Rarity);
        this.RarityBorder.color = rarityColour;

        this.VIPExclusiveDisplay.SetActive(false);

        // listen for button press and dispatch to external component
        if (this.ActionButtonCallback is Action<CarDealerCarSlot>) {
            // The lambda captures this slot, so the external handler learns which slot's button
            // was pressed.
            this.ActionButton.onClick.AddListener(() => ActionButtonCallback(this));
        }
    }

    public DateTime TimeToRefresh { get; private set; }

    public bool HasExpiryTime {
        get { 
            return CarData.Item.DealerSettings.HasDealerExpiryTime;
        }
    }

    void OnDestroy() { if (CarSnapshotTexture != null) { Destroy(CarSnapshotTexture); } }
    public void GetCarSnapshot(Vector2 snapshotSize, string variantID, Action callback) {
        CarPhotoStudio.RequestSnapshot(snapshotSize, variantID, CarPhotoStudio.eRenderCameras.MyCarsCameraSetup, (bool success, Texture2D tex) => {
            // Unity's overloaded equality makes a destroyed slot compare equal to null. If the
            // slot is gone before the snapshot arrives, neither the update nor the caller's
            // callback runs.
            if (this != null) {
                UpdateCarSnapshot(success, tex);
                callback.Invoke();
            }
        });
    }
    public void UpdateCarSnapshot(bool success, Texture2D carSnapshot) {

        if (this != null && success && carSnapshot != null && CarImage != null) {
            // Destroy the previously held texture before taking ownership of the new one;
            // OnDestroy frees whichever texture is held last.
            if (CarSnapshotTexture != null) { Destroy(CarSnapshotTexture); } 
            CarSnapshotTexture = carSnapshot;
            // The sprite covers the whole texture, uses the image's own pivot and 100 pixels per
            // unit.
            CarImage.sprite = Sprite.Create(CarSnapshotTexture, new Rect(0, 0, CarSnapshotTexture.width, CarSnapshotTexture.height), CarImage.rectTransform.pivot, 100);
            if (CarImage.gameObject != null) { CarImage.gameObject.SetActive(true); }
        }
        else if (CarImage != null && CarImage.gameObject != null) {
            CarImage.gameObject.SetActive(false);
        }
    }

    void Update() {
        // The check requires the expiry display to be active, and hiding it below means the swap
        // to the timer-over label and refresh countdown happens once.
        if (CarExpiryDisplay.gameObject.activeInHierarchy) {
            if (CarExpiryDisplay.Finished) {
                this.Purchased.text = Language.Get("TEXT_TIMER_OVER").ToUpper();
                this.Purchased.gameObject.SetActive(true);
                this.CarExpiryDisplay.gameObject.SetActive(false);
                this.CarRefreshDisplay.gameObject.SetActive(true);
            }
        }
    }

    [DebugPanelManualGUI]
    void RenderDebugPanel() {

        CarInventoryItem item = CarData.Item;
        CarDealerSettings settings = item.DealerSettings;
        // Uses the same bought test as Initialise: a positive purchase time.
        bool bought = settings.DealerPurchaseTime > 0;

        GUILayout.Label(bought ? "Owned" : "Not owned");

        GUILayout.Label("DealerTimeToRefresh: {0}".Args(settings.DealerTimeToRefresh));

        if (settings.HasDealerExpiryTime) {

            DateTime expiryTime = settings.CarDealerExpiryTime.FromUnixTimestamp();

            GUILayout.Label("Expires at {0:u}".Args(expiryTime));

            if (GUILayout.Button("Expire now")) {
                // Sets expiry one second before server time, so the expiry timer reports finished
                // and the next Update swaps to the refresh view; TimeToRefresh is moved to the
                // same moment.
                DateTime sillyTime = ServerClock.ServerTime - new TimeSpan(0, 0, 1);
                settings.CarDealerExpiryTime = sillyTime.ToUnixTimestamp();
                CarExpiryDisplay.SetEnd(sillyTime);
                this.TimeToRefresh = sillyTime;
            }

        } else {
            GUILayout.Label("No expiry time!");
        }
    }
}
