/*
 * Runs the vault screen's three box tiles. It keeps their key counts and button texts in step with
 * the player profile, and opens the spin or buy-keys screen when a tile is pressed. Update polls
 * the profile every frame, and cached last counts mean labels are rewritten only when a count
 * changes. The bronze tile also counts down to an hourly free key using server time and
 * LastHourlyBonus. A claim made through BankBoxManager animates the new keys in, and its callback
 * updates the cached counts so the polling does not overwrite the animation.
 */
using UnityEngine;
using UnityEngine.UI;

public class VaultScreen : UIScreen
{
    /// <summary>
    /// Seconds that must pass after LastHourlyBonus before the bronze key can be collected.
    /// </summary>
    private const int GachaTimeSeconds = 3600;

    [KeyboardShortcut(KeyCode.Alpha1)]
    [Header("Vault Screen")]
    [SerializeField]
    private VaultScreenTile BronzeTile = null;
    [KeyboardShortcut(KeyCode.Alpha2)]
    [SerializeField]
    private VaultScreenTile SilverTile = null;
    [KeyboardShortcut(KeyCode.Alpha3)]
    [SerializeField]
    private VaultScreenTile GoldTile = null;

    /// <summary>
    /// Start at -1 so the first UpdateKeyCounts differs from any real count and fills every label.
    /// </summary>
    private int LastBronzeKeyCount = -1;
    private int LastSilverKeyCount = -1;
    private int LastGoldKeyCount = -1;

    /// <summary>
    /// Seconds elapsed at the last countdown redraw; the text changes only when this value does.
    /// </summary>
    private int LastGachaDiff;
    private string LastGachaTimerString;

    private PlayerProfile Profile;

    protected override void Start()
    {
        base.Start();

        Profile = ProfileManager.PlayerProfile;

        // Fills the labels before a bonus claim can start a key animation.
        UpdateKeyCounts();

        BronzeTile.SetClassesForBlueprints("C", "B");
        SilverTile.SetClassesForBlueprints("B", "A");
        GoldTile.SetClassesForBlueprints("A", "S");

        if (Ftue.IsFlagSet(eOnboardingFlag.EventFeedEnabled) && Profile.HourlyBonusAvailable)
        {
            // The callback receives the number of keys added per tier; each tile is given the new
            // profile total and the amount added.
            BankBoxManager.CheckForHourlyBonus((bronzeKeys, silverKeys, goldKeys) =>
            {
                if (bronzeKeys > 0)
                {
                    BronzeTile.ShowKeysBeingAdded(ProfileManager.PlayerProfile.BronzeKeys, bronzeKeys);
                    // Recording the new count here stops UpdateKeyCounts from seeing a change and
                    // replacing the tile's pre-add count with the total while the animation plays.
                    LastBronzeKeyCount = Profile.BronzeKeys;
                }

                if (silverKeys > 0)
                {
                    SilverTile.ShowKeysBeingAdded(ProfileManager.PlayerProfile.SilverKeys, silverKeys);
                    LastSilverKeyCount = Profile.SilverKeys;
                }

                if (goldKeys > 0)
                {
                    GoldTile.ShowKeysBeingAdded(ProfileManager.PlayerProfile.GoldKeys, goldKeys);
                    LastGoldKeyCount = Profile.GoldKeys;
                }
            });
        }
    }

    protected override void Update()
    {
        base.Update();

        UpdateBronzeBoxTimer();
        UpdateKeyCounts();
    }

    private void UpdateBronzeBoxTimer()
    {
        // The countdown is shown only while the player holds no bronze keys; otherwise the open
        // text is written every frame.
        if (Profile.BronzeKeys <= 0)
        {
            int lastHourlyBonus = Profile.LastHourlyBonus;

            int diff = ServerClock.ServerUnixTime - lastHourlyBonus;            

            if (diff != LastGachaDiff)
            {
                // The test is strictly greater, so at exactly 3600 seconds the countdown reads
                // 00:00 and only the next second shows collect.
                bool freeKey = diff > GachaTimeSeconds;

                if (freeKey)
                {
                    BronzeTile.ButtonText.text = Language.Get("TEXT_SPLASH_SCREEN_COLLECT");
                }

                else
                {
                    int timeLeft = Mathf.Max(GachaTimeSeconds - diff, 0);
                    System.TimeSpan time = new System.TimeSpan(0, 0, timeLeft);
                    // Example: 3000 seconds elapsed leaves 600, shown after the free key text as
                    // 10:00; 3599 elapsed shows 00:01.
                    BronzeTile.ButtonText.text = string.Format("{0} {1}", Language.Get("TEXT_VAULT_SCREEN_FREE_KEY"), string.Format("{0:00}:{1:00}", time.Minutes, time.Seconds));
                }

                LastGachaDiff = diff;
            }
        }

        else
        {
            // They have a key, so they shouldn't need to see the countdown
            BronzeTile.ButtonText.text = Language.Get("TEXT_VAULT_SCREEN_OPEN_BRONZE_BOX");
        }
    }

    private void UpdateKeyCounts()
    {
        // Any one changed count rewrites all three labels and the silver and gold button texts;
        // the bronze button text is set by UpdateBronzeBoxTimer instead.
        if (LastBronzeKeyCount != Profile.BronzeKeys
            || LastSilverKeyCount != Profile.SilverKeys
            || LastGoldKeyCount != Profile.GoldKeys)
        {
            BronzeTile.KeyCount.text = "x" + Profile.BronzeKeys;
            SilverTile.KeyCount.text = "x" + Profile.SilverKeys;
            GoldTile.KeyCount.text = "x" + Profile.GoldKeys;

            SilverTile.ButtonText.text = Profile.SilverKeys > 0 ? Language.Get("TEXT_VAULT_SCREEN_OPEN_SILVER_BOX") : Language.Get("TEXT_VAULT_SCREEN_BUY_SILVER_KEYS");
            GoldTile.ButtonText.text = Profile.GoldKeys > 0 ? Language.Get("TEXT_VAULT_SCREEN_OPEN_GOLD_BOX") : Language.Get("TEXT_VAULT_SCREEN_BUY_GOLD_KEYS");

            LastBronzeKeyCount = Profile.BronzeKeys;
            LastSilverKeyCount = Profile.SilverKeys;
            LastGoldKeyCount = Profile.GoldKeys;
        }
    }

    public void UI_BronzeBoxSelected()
    {
        int lastHourlyBonus = Profile.LastHourlyBonus;
        int diff = ServerClock.ServerUnixTime - lastHourlyBonus;

        // Same hourly test as the countdown; once it passes, a press claims the bonus instead of
        // opening a box, even when bronze keys are held.
        if (diff > GachaTimeSeconds)
        {
            // Blocks further presses until the claim callback runs; the callback re-enables the
            // button whether or not keys were added.
            BronzeTile.Button.interactable = false;
            BankBoxManager.CheckForHourlyBonus((bronzeKeys, silverKeys, goldKeys) =>
            {
                if (bronzeKeys > 0)
                {
                    BronzeTile.ShowKeysBeingAdded(ProfileManager.PlayerProfile.BronzeKeys, bronzeKeys);
                    LastBronzeKeyCount = Profile.BronzeKeys;
                }

                BronzeTile.Button.interactable = true;
            });
        }

        else
        {
            // Within the hour and with no bronze keys, the press does nothing.
            if (Profile.BronzeKeys > 0)
            {
                // open a spin screen
                VaultSpinScreen spinScreen = ScreenManager.NewScreen<VaultSpinScreen>(false, true, null, false);
                spinScreen.Mode = BankBoxPrize.eBoxType.Bronze;
            }
        }
    }

    public void UI_SilverBoxSelected()
    {
        // Holding a key opens the spin screen for this tier; otherwise the buy-keys screen opens
        // for the same tier.
        BankBoxPrize.eBoxType boxType = BankBoxPrize.eBoxType.Silver;

        // if they have a key, we can show the spin screen
        if (Profile.SilverKeys > 0)
        {
            VaultSpinScreen spinScreen = ScreenManager.NewScreen<VaultSpinScreen>(true, true, null, false);
            spinScreen.Mode = boxType;
        }

        // kick them out to the shop 
        else
        {
            BuyKeysScreen screen = ScreenManager.NewScreen<BuyKeysScreen>(true, true, null, false);
            screen.Mode = boxType;
        }
    }

    public void UI_GoldBoxSelected()
    {
        BankBoxPrize.eBoxType boxType = BankBoxPrize.eBoxType.Gold;

        // if they have a key, we can show the spin screen
        if (Profile.GoldKeys > 0)
        {
            VaultSpinScreen spinScreen = ScreenManager.NewScreen<VaultSpinScreen>(true, true, null, false);
            spinScreen.Mode = boxType;
        }

        // kick them out to the shop 
        else
        {
            BuyKeysScreen screen = ScreenManager.NewScreen<BuyKeysScreen>(true, true, null, false);
            screen.Mode = boxType;
        }
    }

    public void UI_ReturnToHub()
    {
        // ScreenManager.TopScreen is read only when the delay ends, so the back press goes to
        // whatever screen is on top a quarter second later.
        DeferredAction.Invoke(0.25f, () => ScreenManager.TopScreen.OnBackButtonPressed());
    }

    public void Anim_UpdateKeyCounts()
    {
        // Writes the bronze count straight from the profile without changing LastBronzeKeyCount.
        BronzeTile.KeyCount.text = "x" + Profile.BronzeKeys;
    }
}
