/*
 * Settings screen that reads current values from DeviceQuality, NotificationsManager, PlayerPrefs
 * and the social login state in Awake and shows them on grouped buttons. In each group, the button
 * for the active choice is made non-interactable. Each public handler writes one setting and then
 * refreshes only its own group. The volume sliders work on a loudness scale that is converted to
 * linear volume for AudioManager and PlayerPrefs. Login and logout events are subscribed while the
 * screen is enabled, so the Facebook button label stays current.
 */
using UnityEngine;
using UnityEngine.UI;
using Fabric;

/// <summary>
/// Dialog box that shows when the player opens settings.
/// </summary>
public class ProfileScreen : UIScreen
{
    [SerializeField]
    Button LocalNotifsOff;

    [SerializeField]
    Button LocalNotifsOn;

    [SerializeField]
    Button VibrationOff;

    [SerializeField]
    Button VibrationOn;

    [SerializeField]
    Button RunAt30Fps;

    [SerializeField]
    Button RunAt60Fps;

    [SerializeField]
    GameObject DeviceQualityParent;

    [SerializeField]
    Button DeviceQualityAuto;

    [SerializeField]
    Button DeviceQualityLow;

    [SerializeField]
    Button DeviceQualityMedium;

    [SerializeField]
    Button DeviceQualityHigh;

    [SerializeField]
    Button AutoScreenResButton;

    [SerializeField]
    Button HighScreenResButton;

    [SerializeField]
    Button MediumScreenResButton;

    [SerializeField]
    Button LowScreenResButton;

    [SerializeField]
    Slider MusicVolumeSlider;

    [SerializeField]
    Slider SFXVolumeSlider;

    [SerializeField]
    Button FacebookLogoutButton;

	[SerializeField]
	string CreditsURL = "http://www.gamestudio.example/credits-en/";

	[SerializeField]
	string TermsAndConditionsURL = "http://www.gamestudio.example/terms-of-service/";

	[SerializeField]
	string PrivacyPolicyURL = "http://www.gamestudio.example/privacy/";

    protected override void Awake()
    {
        base.Awake();

        // All groups are refreshed once so the screen opens showing the stored settings rather
        // than the prefab defaults.
        UpdateFpsButtons();
        UpdateDeviceQualityButtons();
        UpdateScreenResButtons();
        UpdateLocalNotificationButtons();
        UpdateVibrationButtons();
        UpdateMusicAndSoundSliders();

		//Check to see if they are logged in, and if so set the button to show log out, else show log in
		if (HutchSocial.Get.IsLoggedIn(HutchSocial.ESocialProvider.k_eFacebook))
		{
			FacebookLogoutButton.SetText(Language.Get("TEXT_OPTIONS_LOG_OUT_OF_FACEBOOK"));
		}
		else
		{
            FacebookLogoutButton.SetText(Language.Get("TEXT_SPLASH_SCREEN_LOG_IN_TO_FACEBOOK"));
		}

        // The label is set first, but the whole button is hidden when Facebook is turned off for
        // this build or session.
        if(!SocialManager.Get.FacebookEnabled)
        {
            FacebookLogoutButton.gameObject.SetActive(false);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        //Update PlayerPrefs directly so the settings are saved even if the game's closed via task switcher unexpectedly
        float MusicVolume = LoudnessToVolume(MusicVolumeSlider.value);
        float SfxVolume = LoudnessToVolume(SFXVolumeSlider.value);

        // Volume at or below 0.01 is stored as disabled, the same threshold the slider handlers
        // use.
        PlayerPrefs.SetFloat("mus_v", Mathf.Clamp01(MusicVolume));
        PlayerPrefs.SetInt("mus_e", (MusicVolume > 0.01f) ? 1 : 0);

        PlayerPrefs.SetFloat("sfx_v", Mathf.Clamp01(SfxVolume));
        PlayerPrefs.SetInt("sfx_e", (SfxVolume > 0.01f) ? 1 : 0);
    }

	/// <summary>
	/// Subscriptions are paired with the removals in OnDisable, so a disabled or destroyed screen
	/// never receives login events.
	/// </summary>
	void OnEnable()
	{
		HutchSocial.NetworkLogInSuccess += FacebookLoginOK;		
		HutchSocial.NetworkLogOut += FacebookLogout;
	}
	void OnDisable()
	{
		HutchSocial.NetworkLogInSuccess -= FacebookLoginOK;		
		HutchSocial.NetworkLogOut -= FacebookLogout;
	}
    /// <summary>
    /// Both handlers ignore other providers, because the same events fire for every social network.
    /// </summary>
    void FacebookLoginOK(HutchSocial.ESocialProvider socialProvider)
	{
		//If this login success message isn't for facebook, return
		if (socialProvider != HutchSocial.ESocialProvider.k_eFacebook)
			return;

        FacebookLogoutButton.SetText(Language.Get("TEXT_OPTIONS_LOG_OUT_OF_FACEBOOK"));
    }
    void FacebookLogout(HutchSocial.ESocialProvider socialProvider)
	{
		//If this logout message isn't for facebook, return
		if (socialProvider != HutchSocial.ESocialProvider.k_eFacebook)
			return;
        FacebookLogoutButton.SetText(Language.Get("TEXT_SPLASH_SCREEN_LOG_IN_TO_FACEBOOK"));
    }

    public void ShowHelpAndSupport()
    {
        HutchSupport.Get.ShowFAQ();
    }

    public void ShowCredits()
    {
		Application.OpenURL(CreditsURL);
    }

    /// <summary>
    /// One button toggles: its action depends on the login state at click time, matching the label
    /// set in Awake and by the event handlers.
    /// </summary>
    public void UI_Facebook_Logout()
    {
		//Check to see if they are logged in, and if so log out, else log in
		bool isLoggedIn = HutchSocial.Get.IsLoggedIn(HutchSocial.ESocialProvider.k_eFacebook);
		if (isLoggedIn)
		{
			HutchSocial.Get.LogOut(HutchSocial.ESocialProvider.k_eFacebook);
		}
		else
		{
			HutchSocial.Get.LogIn(HutchSocial.ESocialProvider.k_eFacebook, false, false);
		}
    }

    public void ShowTermsAndConditions()
    {
		Application.OpenURL(TermsAndConditionsURL);
    }

    public void ShowPrivacyPolicy()
    {
		Application.OpenURL( PrivacyPolicyURL );
    }


    public void DisableLocalNotifs()
    {
        NotificationsManager.Get.EnableLocalNotifications(false);
        UpdateLocalNotificationButtons();
    }

    public void EnableLocalNotifs()
    {
        NotificationsManager.Get.EnableLocalNotifications(true);
        UpdateLocalNotificationButtons();
    }

    /// <summary>
    /// Turning a setting off makes Off non-interactable and On interactable, so only the opposite
    /// choice can be pressed.
    /// </summary>
    void UpdateLocalNotificationButtons()
    {
        bool local = NotificationsManager.Get.LocalNotificationsEnabled();
        LocalNotifsOff.interactable = local;
        LocalNotifsOn.interactable = !local;
    }

    public void DisableVibration()
    {
        PlayerPrefs.SetInt("Vibration", 0);
        UpdateVibrationButtons();
    }

    public void EnableVibration()
    {
        PlayerPrefs.SetInt("Vibration", 1);
        UpdateVibrationButtons();
    }

    void UpdateVibrationButtons()
    {
        // A missing key counts as enabled, so vibration is on until the player turns it off.
        bool vibrating = PlayerPrefs.GetInt("Vibration", 1) == 1;
        VibrationOff.interactable = vibrating;
        VibrationOn.interactable = !vibrating;
    }

    public void Set30Fps()
    {
        DeviceQuality.Set60Fps(false);
        UpdateFpsButtons();
    }

    public void Set60Fps()
    {
        DeviceQuality.Set60Fps(true);
        UpdateFpsButtons();
    }

    /// <summary>
    /// Same pattern: the 30 fps button is pressable only while 60 fps is active, and the reverse.
    /// </summary>
    void UpdateFpsButtons()
    {
        bool using60Fps = DeviceQuality.Get60Fps();
        RunAt30Fps.interactable = using60Fps;
        RunAt60Fps.interactable = !using60Fps;
    }

    public void SetAutoDeviceQuality()
    {
        DeviceQuality.GPUQualityOverride = DeviceQuality.eGPUQuality.None;
        DeviceQuality.CPUQualityOverride = DeviceQuality.eCPUQuality.None;
        DeviceQuality.SetLodsFromQualities();
        UpdateDeviceQualityButtons();
    }

    public void SetHighDeviceQuality()
    {
        DeviceQuality.GPUQualityOverride = DeviceQuality.eGPUQuality.High;
        DeviceQuality.CPUQualityOverride = DeviceQuality.eCPUQuality.High;
        DeviceQuality.SetLodsFromQualities();
        UpdateDeviceQualityButtons();
    }

    public void SetMediumDeviceQuality()
    {
        DeviceQuality.GPUQualityOverride = DeviceQuality.eGPUQuality.Medium;
        // Medium lowers only the GPU tier; the CPU tier stays High.
        DeviceQuality.CPUQualityOverride = DeviceQuality.eCPUQuality.High;
        DeviceQuality.SetLodsFromQualities();
        UpdateDeviceQualityButtons();
    }

    public void SetLowDeviceQuality()
    {
        DeviceQuality.GPUQualityOverride = DeviceQuality.eGPUQuality.Low;
        DeviceQuality.CPUQualityOverride = DeviceQuality.eCPUQuality.Low;
        DeviceQuality.SetLodsFromQualities();
        UpdateDeviceQualityButtons();
    }

    void UpdateDeviceQualityButtons()
    {
        // On low-memory devices the whole quality group is hidden, so the override cannot be
        // changed from here.
        if (DeviceQuality.LowMemoryDevice())
        {
            DeviceQualityParent.SetActive(false);
            return;
        }

        // The buttons reflect only the GPU override, which is distinct for each of the four
        // presets.
        DeviceQuality.eGPUQuality quality = DeviceQuality.GPUQualityOverride;
        DeviceQualityAuto.interactable = quality != DeviceQuality.eGPUQuality.None;
        DeviceQualityHigh.interactable = quality != DeviceQuality.eGPUQuality.High;
        DeviceQualityMedium.interactable = quality != DeviceQuality.eGPUQuality.Medium;
        DeviceQualityLow.interactable = quality != DeviceQuality.eGPUQuality.Low;
    }

    public void SetAutoScreenRes()
    {
        DeviceQuality.ScreenRes = DeviceQuality.eScreenRes.Auto;
        DeviceQuality.SetBufferResolutions();
        UpdateScreenResButtons();
    }

    public void SetHighScreenRes()
    {
        DeviceQuality.ScreenRes = DeviceQuality.eScreenRes.High;
        DeviceQuality.SetBufferResolutions();
        UpdateScreenResButtons();
    }

    public void SetMediumScreenRes()
    {
        DeviceQuality.ScreenRes = DeviceQuality.eScreenRes.Medium;
        DeviceQuality.SetBufferResolutions();
        UpdateScreenResButtons();
    }

    public void SetLowScreenRes()
    {
        DeviceQuality.ScreenRes = DeviceQuality.eScreenRes.Low;
        DeviceQuality.SetBufferResolutions();
        UpdateScreenResButtons();
    }

    /// <summary>
    /// Unlike quality, resolution is offered on every device; the chosen mode is applied through
    /// SetBufferResolutions before the buttons refresh.
    /// </summary>
    void UpdateScreenResButtons()
    {
        DeviceQuality.eScreenRes res = DeviceQuality.ScreenRes;
        AutoScreenResButton.interactable = res != DeviceQuality.eScreenRes.Auto;
        HighScreenResButton.interactable = res != DeviceQuality.eScreenRes.High;
        MediumScreenResButton.interactable = res != DeviceQuality.eScreenRes.Medium;
        LowScreenResButton.interactable = res != DeviceQuality.eScreenRes.Low;
    }

    public void UI_SetMusicVolume()
    {
        float volume = LoudnessToVolume(MusicVolumeSlider.value);


        AudioManager.MusicVolume = volume;

        // A volume under 0.01 disables music and one above enables it; a value of exactly 0.01
        // leaves the current flag unchanged.
        if (volume < 0.01f && AudioManager.MusicEnabled)
        {
            AudioManager.MusicEnabled = false;
        }
        if (volume > 0.01f && !AudioManager.MusicEnabled)
        {
            AudioManager.MusicEnabled = true;
        }
    }


    public void UI_SetSoundVolume()
    {
        float volume = LoudnessToVolume(SFXVolumeSlider.value);
        AudioManager.SfxVolume = volume;
        // Sound effects take the flag directly from the threshold on every change, instead of
        // changing it only on a transition.
        AudioManager.SfxEnabled = volume > 0.01f;
    }

    void UpdateMusicAndSoundSliders()
    {
        float defaultVol = 1.0f;
        // A missing pref gives full volume, which maps back to the slider's maximum of 1.
        MusicVolumeSlider.value = VolumeToLoudness(PlayerPrefs.GetFloat("mus_v", defaultVol));
        SFXVolumeSlider.value = VolumeToLoudness(PlayerPrefs.GetFloat("sfx_v", defaultVol));
    }

    float LoudnessToVolume(float loudness)
    {
        // The exponent is log base 4 of 10, about 1.661, so slider 0.5 gives 0.5^1.661 ≈ 0.316
        // volume, that is 10^-0.5. A slider below about 0.0625 gives a volume under 0.01 and
        // counts as muted.
        var exponent = Mathf.Log(10.0f, 4.0f);
        return Mathf.Clamp01(Mathf.Pow(Mathf.Clamp01(loudness), exponent));
    }

    float VolumeToLoudness(float volume)
    {
        var exponent = Mathf.Log(10.0f, 4.0f);
        // Inverse of LoudnessToVolume: the power 1/1.661 maps 0.316 back to 0.5, so stored volumes
        // reopen at the same slider position.
        return Mathf.Clamp01(Mathf.Pow(Mathf.Clamp01(volume), 1.0f / exponent));
    }
}
