using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Unity UI Screen with components required to display and perform functionality
/// in the Cash Conversion Screen.
/// </summary>
public class CashConversionScreen : UIScreen {


    #region Variables

    [SerializeField] private Slider ConversionSliderPrefill = null;
    [SerializeField] private Slider ConversionSlider = null;

    [SerializeField] private Text CurrentCashBalance = null;
    [SerializeField] private Text CurrentGoldBalance = null;
    [SerializeField] private Text LevelCapLabel = null;
    [SerializeField] private Text DesiredCashBalance = null;
    [SerializeField] private Text CashToEarn = null;
    [SerializeField] private CurrencyLozenge GoldCostLozenge = null;
    [SerializeField] private Text GoldCostText = null;
    [SerializeField] private Color NormalGoldTextColour = default(Color);
    [SerializeField] private Color NotEnoughGoldTextColour = default(Color);

    [SerializeField] private Button ConvertButton = null;
    [SerializeField] private Button BuyMoreGoldButton = null;
    [SerializeField] private HeldButton DecrementButton = null;
    [SerializeField] private HeldButton IncrementButton = null;

    /// <summary>
    /// Seconds between steps while a fine-tuning button is held. After a 0.5 s delay this shrinks
    /// from 0.2 to 0.005 over 2 s.
    /// </summary>
    private const float DefaultAdjustmentFrequency = 0.2f;
    private const float MaxAdjustmentFrequency = 0.005f;
    private const float AdjustmentAccelDelay = 0.5f;
    private const float SecondsToReachMaxFrequency = 2f;
    private float CurrentAdjustmentSpeed = DefaultAdjustmentFrequency;

    private PlayerProfile Profile = null;

    // cash conversion display values
    private long GoldCost = 0;
    private long RoundedCashToEarn = 0;

    // server request state
    private bool RequestInProgress = false;

    // if the user slides the slider beyond their Gold balance, this flag will stop the slider stopping outright
    private bool SliderCanExceedGoldBalance = false;

    // analytics
    private bool AdjustedForFirstTime = false;

    // associated with holding inc / dec buttons
    private eButtonPressed ButtonLastPressed = eButtonPressed.None;
    private float TimeUntilNextAdjustment = 0f;
    private float HoldTime = 0f;

    private enum eButtonPressed { None, Increment, Decrement }

    #endregion


    /// <summary>
    /// Profile must be set before the first slider and value update, since both read it.
    /// </summary>
    protected override void Awake() {

        base.Awake();

        this.Profile = ProfileManager.PlayerProfile;

        // set up slider values
        UpdateCurrencySliders();
        UpdateValues();

        // listen for slider changes to play an animation
        this.ConversionSlider.onValueChanged.AddListener(SliderValueChanged);

        // send analytics that we've entered this screen
        AnalyticsManager.OnCurrencyConversionStart();
    }

    /// <summary>
    /// Order matters. Sliders are clamped to current cash first, then held buttons move the slider,
    /// then the values are recomputed and may snap it back.
    /// </summary>
    protected override void Update() {

        base.Update();

        UpdateCurrencySliders();
        UpdateFineTuningButtons();
        UpdateValues();

        // never enable 'convert' when there's nothing to convert
        if (RequestInProgress == false) {
            // While a request is in flight, the buttons stay as SetButtonsInteractable left them.
            this.ConvertButton.interactable = (GoldCost > 0);                
        }
    }


    private void UpdateCurrencySliders() {

        // stop the player from entering too much Cash
        this.ConversionSliderPrefill.maxValue = CurrencyManager.CashLimit;
        this.ConversionSliderPrefill.value = Profile.CurrentCash;

        this.ConversionSlider.maxValue = CurrencyManager.CashLimit;
        // The slider can never sit below current cash, so the amount to earn starts at zero rather
        // than negative.
        this.ConversionSlider.value = Mathf.Max(Profile.CurrentCash, this.ConversionSlider.value);
    }


    /// <summary>
    /// This method covers frequency regulation which couldnt be done easily in the Unity Editor.
    /// </summary>
    private void UpdateFineTuningButtons() {

        // temporarily store the current relevant button being held
        // this is used to determine if the user has changed which button is being held, so we can reset some variables
        eButtonPressed buttonHeld = eButtonPressed.None;

        // the number of multiples of CashPerGold to add or subtract from the Slider value
        int multiplier = 0;

        // if the user isnt currently holding a single button
        if ((IncrementButton.Held == false && DecrementButton.Held == false) ||
            (IncrementButton.Held == true && DecrementButton.Held == true)) {

            buttonHeld = eButtonPressed.None;

        } else if (IncrementButton.Held) {
            buttonHeld = eButtonPressed.Increment;

        } else if (DecrementButton.Held) {
            buttonHeld = eButtonPressed.Decrement;
        }

        // if the player isnt holding the same button continuously, reset the adjustment speed
        if (ButtonLastPressed != buttonHeld) {
            CurrentAdjustmentSpeed = DefaultAdjustmentFrequency;
            TimeUntilNextAdjustment = CurrentAdjustmentSpeed;
            HoldTime = 0f;
        }

        // if the user is holding down a button
        if (buttonHeld != eButtonPressed.None) {

            // calculate how long theyve been buttonHeld down
            HoldTime += Time.unscaledDeltaTime;

            // if theyve been holding it long enough to begin acceleration
            if (HoldTime > AdjustmentAccelDelay) {
                // Lerp clamps t to 0..1. At HoldTime 1.5 s, t = 0.5 and speed = 0.1025 s. Full
                // speed comes at 2.5 s.
                CurrentAdjustmentSpeed = Mathf.Lerp(DefaultAdjustmentFrequency, MaxAdjustmentFrequency, (HoldTime - AdjustmentAccelDelay) / SecondsToReachMaxFrequency);
            }   

            TimeUntilNextAdjustment -= Time.unscaledDeltaTime;

            if (TimeUntilNextAdjustment <= 0f) {

                // multiplier = 1 + floor(running_time / speed)
                // e.g. if speed = 0.5s, running_time = 2s, multiplier = 1 + 4 = 5
                multiplier = (1 + Mathf.FloorToInt(Mathf.Abs(TimeUntilNextAdjustment) / CurrentAdjustmentSpeed));

                float excessTime = Mathf.Abs(TimeUntilNextAdjustment) % CurrentAdjustmentSpeed;

                // The remainder carries over: 0.012 % 0.005 = 0.002, so the next step is due in
                // 0.003.
                TimeUntilNextAdjustment = (CurrentAdjustmentSpeed - excessTime);
            }

            if (multiplier > 0) {

                // add or subtract how many cash you get for our gold * multiplier
                int directionMultiplier = (buttonHeld == eButtonPressed.Increment) ? 1 : -1;

                int exchangeRate = ExchangeRateAtCurrentRank();

                // Each step is one gold's worth of cash. The Slider clamps the result to its min
                // and max.
                ConversionSlider.value += (exchangeRate * directionMultiplier * multiplier);
            }

        }

        ButtonLastPressed = buttonHeld;
    }

    private void UpdateValues() {

        // The rate is never below 1, so the divisions below cannot divide by zero.
        int exchangeRateOne = ExchangeRateAtCurrentRank();

        // EXISTING BALANCES
        this.CurrentCashBalance.text = Language.Format("TEXT_CASH_CONVERSION_SCREEN_CASH_NOW", Currency.Soft(Profile.CurrentCash));
        this.CurrentGoldBalance.text = Currency.Hard(GoldCost);

        this.LevelCapLabel.text = Language.Get("TEXT_CASH_CONVERSION_SCREEN_LEVEL_X_CAP");

        // CASH TO BE RECEIVED
        // -------------------

        // if the slider is at the max possible point (which may exceed gold cost)
        // this is so the player can reach the slider max even if it doesnt line up with the exchange rate turnover
        if (ConversionSlider.value == ConversionSlider.maxValue) {
            RoundedCashToEarn = (long)ConversionSlider.value - Profile.CurrentCash;

        } else {

            // round the cash increase to the nearest multiple of the players' exchange rate
            RoundedCashToEarn = Mathf.RoundToInt((ConversionSlider.value - Profile.CurrentCash) / exchangeRateOne) * exchangeRateOne;
        }

        // GOLD COST FROM CASH
        // -------------------

        // i.e. round up to the whole Gold division required to cover whatever rounded cash will be discarded
        GoldCost = Mathf.CeilToInt((float)RoundedCashToEarn / exchangeRateOne);

        // if the user is going over their gold balance
        if (GoldCost >= Profile.CurrentPremium && SliderCanExceedGoldBalance == false) {
            GoldCost = Profile.CurrentPremium;

            // update the cash amount based on rounded gold balance, so that the slider goes right with the player's Gold Balance
            RoundedCashToEarn = GoldCost * exchangeRateOne;

            // set the slider exactly to the gold balance so the user isnt confused
            ConversionSlider.value = RoundedCashToEarn + Profile.CurrentCash;
        }

        // total cash to be received
        this.DesiredCashBalance.text = Currency.Soft(RoundedCashToEarn);

        this.CashToEarn.text = Language.Format("TEXT_CASH_CONVERSION_SCREEN_FOR_X_CASH", Currency.Soft(RoundedCashToEarn));

        this.GoldCostLozenge.DisplayCurrency(GoldCost, Currency.eType.Gold, true);

        // The over-balance colour can only appear while SliderCanExceedGoldBalance is true, since
        // otherwise the cost was clamped above.
        this.GoldCostText.color = (GoldCost <= Profile.CurrentPremium) ? NormalGoldTextColour : NotEnoughGoldTextColour;
    }


    #region Unity UI event handlers

    /// <summary>
    /// Triggered by the EventTrigger on the Button element back in the Unity Editor.
    /// </summary>
    public void UI_OnPointerUp() {

        // if they tap the slider beyond their available Gold balance, stop it going back later
        if (SliderCanExceedGoldBalance == false && GoldCost >= Profile.CurrentPremium) {
            SliderCanExceedGoldBalance = true;

        // they're back in the groove of purchasing, so re-enable slider protection
        } else if (SliderCanExceedGoldBalance == true && GoldCost < Profile.CurrentPremium) {
            SliderCanExceedGoldBalance = false;
        }

        if (AdjustedForFirstTime == false) {
            AnalyticsManager.OnCurrencyConversionSet();
            AdjustedForFirstTime = true;
        }
    }

    /// <summary>
    /// Triggered by the player's desire to convert their currently selected Gold amount to an equivalent of Cash.
    /// </summary>
    public void UI_Exchange() {

        // The balance is checked again at tap time, since the cost can exceed it once clamping is
        // off.
        if (ProfileManager.PlayerProfile.CurrentPremium < GoldCost) {
            ShowNotEnoughGoldDialog();
            return;
        }

        DialogBoxSettings dbSettings = new DialogBoxSettings() {
            DisableAutoTranslate = true,
            Title = Language.Get("TEXT_CASH_CONVERSION_SCREEN_CONFIRM_DIALOG_TITLE"),
            Text = Language.Format("TEXT_CASH_CONVERSION_SCREEN_CONFIRM_DIALOG_TEXT", Currency.Hard(GoldCost), Currency.Soft(RoundedCashToEarn)),
            OptionToTriggerOnBackButton = 0,
            PrefabName = "DialogBox_Blank",
            UntranslatedAnalyticsText = "TEXT_CASH_CONVERSION_SCREEN_CONFIRM_DIALOG_TEXT"
        };

        dbSettings.AddButton("TEXT_CANCEL", () => {
            AudioManager.PlaySfx(SFX.UI.Back);
        }, true);

        // GoldCost and RoundedCashToEarn are read when Convert is pressed, not when the dialog was
        // built.
        dbSettings.AddButton("TEXT_CASH_CONVERSION_SCREEN_CONVERT", GoldCost, Currency.eType.Gold, () => {
            AudioManager.PlaySfx(SFX.UI.Purchase);
            this.SetButtonsInteractable (false);
            ConfirmExchange (GoldCost, RoundedCashToEarn);
        }, true);

        UIScreen.ShowDialogBox(dbSettings);
    }

    /// <summary>
    /// Buttons are disabled by the caller and re-enabled in every response path. The response
    /// branches are error, not enough gold, changed amount, or success.
    /// </summary>
    private void ConfirmExchange(long goldToExchange, long expectedCashReceived) {

        RequestInProgress = true;
        new GameSparks.Api.Requests.LogEventRequest()
            .SetEventKey("CurrencyExchangeHandler_v02400")
            .SetEventAttribute("goldToExchange", goldToExchange)
            .SetEventAttribute("expectedCashReceived", expectedCashReceived)
            .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Currency_ExchangeHandler)
            .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Currency_ExchangeHandler)
            .LogResponse(ResponseFlags.ShowOverlay, (GameSparks.Api.Responses.LogEventResponse response) => {

                RequestInProgress = false;

                this.SetButtonsInteractable (true);

                // -- SERVER REPORTS BAD REQUEST --
                if (response.HasErrors) {

                    Debug.LogError(Topic.PlayerData, "ARG; there was a server error when converting gold to cash! Full error: {0}", response.Errors.JSON);

                } else {

                    // update player's client-side values
                    GameSparks.Core.GSData data = response.ScriptData;

                    // Balances are updated from script data before branching, including the
                    // not-enough-gold and changed-amount cases.
                    CurrencyManager.UpdateBalances(data);

                    // -- NOT ENOUGH GOLD --
                    if (data.ContainsKey("notEnoughGold")) {
                        ShowNotEnoughGoldDialog();

                        return;

                        // -- EXCHANGE RATE CHANGED --
                    } else if (data.ContainsKey("actualCashReceived")) {

                        // A missing number reads as 0.
                        long actualCashReceived = data.GetNumber("actualCashReceived") ?? 0;

                        Debug.LogWarning(Topic.PlayerData, "WAT: player expected ${0} for converting {1}G, but the server says they're supposed to receive ${2}",
                            expectedCashReceived, goldToExchange, actualCashReceived);

                        // inform the player that the exchange rate changed while they were on the screen
                        ShowExchangeRateChangedDialog(goldToExchange, expectedCashReceived, actualCashReceived);

                        return;

                        // -- SUCCESS --
                    } else {
                        AnalyticsManager.OnCurrencyConversionComplete(goldToExchange, expectedCashReceived);
                        if (Profile.LastIAPData != null)
                        {
                            AnalyticsManager.OnExchangeAfterIAP(goldToExchange, Profile.LastIAPData.Price, Profile.LastIAPData.CurrencyReceived);
                            Profile.LastIAPData = null;
                            Profile.Save();
                        }

                        // record the fact that the player earned cash via converting gold
                        Profile.LastConversionData = new LastCashConversionData() {
                            GoldExchanged = goldToExchange,
                            CashReceived = expectedCashReceived
                        };
                    }
                }
            });
    }


    private void ShowExchangeRateChangedDialog(long goldToExchange, long expectedCashReceived, long actualCashReceived) {

        DialogBoxSettings dbSettings = new DialogBoxSettings() {
            DisableAutoTranslate = true,
            Title = Language.Get("TEXT_CASH_CONVERSION_SCREEN_RATE_CHANGED_DIALOG_TITLE"),
            Text = Language.Format("TEXT_CASH_CONVERSION_SCREEN_RATE_CHANGED_DIALOG_TEXT", 
                                   Currency.Soft(actualCashReceived), Currency.Soft(expectedCashReceived), Currency.Hard(goldToExchange)),
            OptionToTriggerOnBackButton = 0,
            PrefabName = "DialogBox_Blank",
            UntranslatedAnalyticsText = "TEXT_CASH_CONVERSION_SCREEN_RATE_CHANGED_DIALOG_TEXT"
        };

        dbSettings.AddButton("TEXT_CANCEL", () =>  {
            AudioManager.PlaySfx(SFX.UI.Back);
        }, true);

        dbSettings.AddButton("TEXT_CASH_CONVERSION_SCREEN_CONVERT", goldToExchange, Currency.eType.Gold, () =>  {
            AudioManager.PlaySfx(SFX.UI.Purchase);
            this.SetButtonsInteractable (false);
            // The retry sends the server's figure as the new expectation.
            ConfirmExchange(goldToExchange, actualCashReceived);
        }, true);

        UIScreen.ShowDialogBox(dbSettings);
    }

    private void ShowNotEnoughGoldDialog() {

        DialogBoxSettings dbSettings = new DialogBoxSettings() {
            DisableAutoTranslate = true,
            Title = Language.Get("TEXT_INSUFFICIENT_FUNDS"),
            Text = Language.Get("TEXT_CASH_CONVERSION_SCREEN_NOT_ENOUGH_GOLD_DIALOG_TEXT"),
            OptionToTriggerOnBackButton = 0,
            PrefabName = "DialogBox_Blank",
            UntranslatedAnalyticsText = "TEXT_CASH_CONVERSION_SCREEN_NOT_ENOUGH_GOLD_DIALOG_TEXT"
        };

        dbSettings.AddButton("TEXT_NO", () =>  {
            AudioManager.PlaySfx(SFX.UI.Back);
        }, true);

        dbSettings.AddButton("TEXT_SHOP", () =>  {
            AudioManager.PlaySfx(SFX.UI.Select);

            // This needs a ScreenManagerController on the same GameObject.
            ScreenManagerController controller = GetComponent<ScreenManagerController>();
            controller.UI_ShowBuyGoldScreen();

        }, true);

        UIScreen.ShowDialogBox(dbSettings);
    }

    /// <summary>
    /// One step of one gold's worth of cash. The Slider clamps the value.
    /// </summary>
    public void UI_SliderIncrement()
    {
        int exchangeRate = ExchangeRateAtCurrentRank();
        ConversionSlider.value += exchangeRate;
    }

    public void UI_SliderDecrement() {
        int exchangeRate = ExchangeRateAtCurrentRank();
        ConversionSlider.value -= exchangeRate;
    }


    private void SetButtonsInteractable(bool interactable)
    {
        this.ConvertButton.interactable = interactable;
        this.BuyMoreGoldButton.interactable = interactable;
    }
    #endregion


    #region Misc

    /// <summary>
    /// Handles UnityEvent dispatched when the ConversionSlider's Value changes.
    /// </summary>
    private void SliderValueChanged(float value) {
        animator.SetBool("HandleTouched", true);
    }

    /// <summary>
    /// Never returns less than 1. Missing rank data or a rate of zero or below falls back to 1.
    /// </summary>
    private int ExchangeRateAtCurrentRank() {

        RankData rank = RankManager.GetCurrentRankData();

        if (rank == null) {
            Debug.LogError(Topic.Trading, "CurrentRankData is null?! Return exchange rate: 1");
            return 1;
        }

        if (rank.CashPerGold <= 0) {
            Debug.LogError(Topic.Trading, "CashPerGold: [{0}] <= 0. Eh?!", rank.CashPerGold);
            return 1;			
        }

        return rank.CashPerGold;
    }

    #endregion
}
