/*
 * Lets the player spend a key of the tier held in Mode to open a vault box, then shows what it
 * held. Start skins the screen for the tier, shows the key count and picks a random box number.
 * UI_OpenBox asks BankBoxManager for a prize; a prize fills the popup through SetPopupData and
 * plays the open animation, while no prize leads to a keys dialog or the key shop. The Processing
 * flag blocks further opens until a failure clears it or UI_NewBankBox closes the vault, and
 * Update keeps Back disabled while the open animation runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class VaultSpinScreen : UIScreen
{
	[SerializeField]
	[Header("Vault Spin Screen")]
	[KeyboardShortcut(KeyCode.Return)]
	private Button BankBoxButton;

	[SerializeField]
	private Image KeyGraphic;

	[SerializeField]
	private Image DoorGraphic;

	[SerializeField]
	private Image OpenDoorGraphic;

	[SerializeField]
	private RawImage BackgroundGraphic;

	[SerializeField]
	private Image GlowGraphic;

	[SerializeField]
	private Text RemainingKeys;

	[SerializeField]
	private Text BoxNumber;

	[SerializeField]
	[Header("Sprites")]
	private Sprite BronzeKeySprite;

	[SerializeField]
	private Sprite SilverKeySprite;

	[SerializeField]
	private Sprite GoldKeySprite;

	[SerializeField]
	private Sprite BronzeDoorSprite;

	[SerializeField]
	private Sprite SilverDoorSprite;

	[SerializeField]
	private Sprite GoldDoorSprite;

	[SerializeField]
	private Sprite BronzeOpenDoorSprite;

	[SerializeField]
	private Sprite SilverOpenDoorSprite;

	[SerializeField]
	private Sprite GoldOpenDoorSprite;

	[SerializeField]
	private Texture BronzeBGSprite;

	[SerializeField]
	private Texture SilverBGSprite;

	[SerializeField]
	private Texture GoldBGSprite;

	[SerializeField]
	[Header("Glow Colours")]
	private Color BronzeGlowColour;

	[SerializeField]
	private Color SilverGlowColour;

	[SerializeField]
	private Color GoldGlowColour;

	[SerializeField]
	[Header("Popup Parameters")]
	private GameObject PopupObject;

	[SerializeField]
	private Text PopupTitle;

	[SerializeField]
	private Text PopupBody;

	[SerializeField]
	private Text PopupBody2;

	[SerializeField]
	private Image GoldPrizeGraphic;

	[SerializeField]
	private Image CashPrizeGraphic;

	[SerializeField]
	private Image CarPrizeGraphic;

	[SerializeField]
	private Image ProPackPrizeGraphic;

	[SerializeField]
	private Image ClassGraphic;

	[SerializeField]
	private Text ClassText;

	[SerializeField]
	private Image FreeBetPrizeGraphic;

	[KeyboardShortcut(KeyCode.Return)]
	[SerializeField]
	private Button OkButton;

	/// <summary>
	/// Set by UI_OpenBox before the request; cleared only on an error or empty result, or by
	/// UI_NewBankBox, so a won box cannot be opened again.
	/// </summary>
	private bool Processing;

	/// <summary>
	/// Tier that picks the sprites, the key counter and the key type OpenBox spends; it must be set
	/// before Start for the first skinning to match.
	/// </summary>
	public BankBoxPrize.eBoxType Mode
	{
		get;
		set;
	}

	protected override void Start()
	{
		base.Start();
		AudioManager.PlaySfx(SFX.UI.VaultNext);
		UpdateGraphicsAndKeyCount();
		RandomiseBoxNumber();
		PopupObject.SetActive(false);
		// The cash-limit warning is only shown for the Bronze tier, and only when current cash is
		// already at or over CurrencyManager.CashLimit.
		if (Mode == BankBoxPrize.eBoxType.Bronze && ProfileManager.PlayerProfile.CurrentCash >= CurrencyManager.CashLimit)
		{
			this.ShowDialogBox("CashLimitWarning");
		}
	}

	protected override void Update()
	{
		base.Update();
		if (animator.GetCurrentAnimatorStateInfo(0).IsName("VaultOpen"))
		{
			// normalizedTime reaches 1 after one full play of the state, so at 0.5 Back stays
			// disabled and at 1.0 it is enabled again.
			bool backButtonEnabled = animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f;
			NavbarManager.Navbar.SetBackButtonEnabled(backButtonEnabled);
		}
		else
		{
			NavbarManager.Navbar.SetBackButtonEnabled(enabled: true);
		}
		// Refreshed every frame, so key changes made while the screen is open show up without
		// another call.
		UpdateKeyCount();
	}

	private void UpdateGraphicsAndKeyCount()
	{
		UpdateGraphicSprites();
		UpdateKeyCount();
	}

	private void UpdateGraphicSprites()
	{
		switch (Mode)
		{
		case BankBoxPrize.eBoxType.Bronze:
			KeyGraphic.sprite = BronzeKeySprite;
			DoorGraphic.sprite = BronzeDoorSprite;
			OpenDoorGraphic.sprite = BronzeOpenDoorSprite;
			BackgroundGraphic.texture = BronzeBGSprite;
			GlowGraphic.color = BronzeGlowColour;
			break;
		case BankBoxPrize.eBoxType.Silver:
			KeyGraphic.sprite = SilverKeySprite;
			DoorGraphic.sprite = SilverDoorSprite;
			OpenDoorGraphic.sprite = SilverOpenDoorSprite;
			BackgroundGraphic.texture = SilverBGSprite;
			GlowGraphic.color = SilverGlowColour;
			break;
		case BankBoxPrize.eBoxType.Gold:
			KeyGraphic.sprite = GoldKeySprite;
			DoorGraphic.sprite = GoldDoorSprite;
			OpenDoorGraphic.sprite = GoldOpenDoorSprite;
			BackgroundGraphic.texture = GoldBGSprite;
			GlowGraphic.color = GoldGlowColour;
			break;
		}
	}

	/// <summary>
	/// Exactly 1 key uses the singular text; any other count, 0 included, goes through the
	/// formatted plural with the number.
	/// </summary>
	private void UpdateKeyCount()
	{
		switch (Mode)
		{
		case BankBoxPrize.eBoxType.Bronze:
			if (ProfileManager.PlayerProfile.BronzeKeys == 1)
			{
				RemainingKeys.text = Language.Get("TEXT_VAULT_SCREEN_BRONZE_KEY_AVAILABLE");
			}
			else
			{
				RemainingKeys.text = Language.Format("TEXT_VAULT_SCREEN_BRONZE_KEYS_AVAILABLE", ProfileManager.PlayerProfile.BronzeKeys);
			}
			break;
		case BankBoxPrize.eBoxType.Silver:
			if (ProfileManager.PlayerProfile.SilverKeys == 1)
			{
				RemainingKeys.text = Language.Get("TEXT_VAULT_SCREEN_SILVER_KEY_AVAILABLE");
			}
			else
			{
				RemainingKeys.text = Language.Format("TEXT_VAULT_SCREEN_SILVER_KEYS_AVAILABLE", ProfileManager.PlayerProfile.SilverKeys);
			}
			break;
		case BankBoxPrize.eBoxType.Gold:
			if (ProfileManager.PlayerProfile.GoldKeys == 1)
			{
				RemainingKeys.text = Language.Get("TEXT_VAULT_SCREEN_GOLD_KEY_AVAILABLE");
			}
			else
			{
				RemainingKeys.text = Language.Format("TEXT_VAULT_SCREEN_GOLD_KEYS_AVAILABLE", ProfileManager.PlayerProfile.GoldKeys);
			}
			break;
		}
	}

	private void RandomiseBoxNumber()
	{
		// Range with ints excludes the upper bound, giving 0 to 9999; "D4" pads to four digits, so
		// 42 shows as "0042".
		BoxNumber.text = UnityEngine.Random.Range(0, 10000).ToString("D4");
	}

	private void SetPopupData(BankBoxPrize prize)
	{
		EnumUtils.TryParse<BankBoxPrize.ePrizeType>(prize.PrizeType, out var result);
		// Every prize graphic is hidden and the second body line cleared first, so nothing from a
		// previous prize is left showing.
		GoldPrizeGraphic.gameObject.SetActive(value: false);
		CashPrizeGraphic.gameObject.SetActive(value: false);
		CarPrizeGraphic.gameObject.SetActive(value: false);
		ProPackPrizeGraphic.gameObject.SetActive(value: false);
		ClassGraphic.gameObject.SetActive(value: false);
		PopupBody2.text = string.Empty;
		switch (result)
		{
		case BankBoxPrize.ePrizeType.Cash:
			PopupTitle.text = Language.Format("TEXT_VAULT_SCREEN_CASH_WON_TITLE").ToUpper();
			PopupBody.text = Language.Format("TEXT_VAULT_SCREEN_CURRENCY_WON_BODY", Currency.Soft(int.Parse(prize.PrizeValue)));
			CashPrizeGraphic.gameObject.SetActive(value: true);
			break;
		case BankBoxPrize.ePrizeType.Gold:
			PopupTitle.text = Language.Format("TEXT_VAULT_SCREEN_GOLD_WON_TITLE").ToUpper();
			PopupBody.text = Language.Format("TEXT_VAULT_SCREEN_CURRENCY_WON_BODY", Currency.Hard(int.Parse(prize.PrizeValue)));
			GoldPrizeGraphic.gameObject.SetActive(value: true);
			break;
		case BankBoxPrize.ePrizeType.BlueprintPiece:
		{
			string text = Language.Get(prize.PrizeValue2);
			string text2 = Language.Get(prize.PrizeValue3);
			string text3 = Language.Get(prize.PrizeValue4);
			// Joins the first two localised parts with a space and adds the third in quotes only
			// when it is not empty, e.g. "A B" or "A B \"C\"".
			string text4 = $"{text} {text2}{((!string.IsNullOrEmpty(text3)) ? (" " + text3.Quote()) : string.Empty)}";
			string variantId = prize.PrizeValue;
			// PrizeValue6 picks between winning pieces of a blueprint and completing it.
			if (!prize.PrizeValue6)
			{
				PopupTitle.text = Language.Format("TEXT_VAULT_SCREEN_BLUEPRINT_WON_TITLE").ToUpper();
				int num = int.Parse(prize.PrizeValue5);
				// PrizeValue5 is the piece count: 1 or less uses the singular text, 3 uses the
				// plural text with 3.
				PopupBody.text = ((num <= 1) ? Language.Format("TEXT_VAULT_SCREEN_BLUEPRINT_WON_BODY", text4) : Language.Format("TEXT_VAULT_SCREEN_BLUEPRINTS_WON_BODY", num, text4));
				// Finds the player's progress for this car variant to show pieces held against
				// pieces required.
				CarBlueprintData carBlueprintData = ProfileManager.PlayerProfile.BlueprintPieces.Find((CarBlueprintData x) => x.CarVariant.CarVariantID == variantId);
				if (carBlueprintData != null)
				{
					PopupBody2.text = Language.Format("TEXT_VAULT_SCREEN_BLUEPRINTS_YOU_NOW_HAVE_N_PIECES", carBlueprintData.Pieces, carBlueprintData.PiecesRequired);
				}
				else
				{
					Debug.LogError(Topic.Vault, "Can't find blurprint data for {0}", variantId.Quote());
				}
				AnalyticsManager.OnBlueprintWin(variantId);
			}
			else
			{
				PopupTitle.text = Language.Format("TEXT_VAULT_SCREEN_BLUEPRINT_COMPLETED_TITLE").ToUpper();
				PopupBody.text = Language.Format("TEXT_VAULT_SCREEN_BLUEPRINT_COMPLETED_BODY", text4);
				AnalyticsManager.OnBlueprintWinComplete(variantId);
			}
			// Both blueprint branches ask for a photo of the car; it appears later, once the
			// snapshot callback succeeds.
			RequestSnapshot(variantId);
			break;
		}
		case BankBoxPrize.ePrizeType.ProPack:
		{
			PopupTitle.text = Language.Format("TEXT_VAULT_SCREEN_PRO_PACK_WON_TITLE").ToUpper();
			PopupBody.text = Language.Format("TEXT_VAULT_SCREEN_PRO_PACK_WON_BODY", prize.PrizeValue, prize.PrizeValue2);
			// The token sprite path comes from the lowercased PrizeValue2; if loading fails the
			// error is logged and the graphic keeps its previous sprite.
			string path = "Manufacturers/TokensXL/{0}_token_xl".Args(prize.PrizeValue2.ToLower());
			Sprite sprite = Resources.Load<Sprite>(path);
			if (sprite == null)
			{
				Debug.LogError("Failed to load Sprite resource {0}", path.Quote());
			}
			else
			{
				ProPackPrizeGraphic.sprite = sprite;
			}
			ClassGraphic.gameObject.SetActive(value: true);
			// PrizeValue supplies both the class badge colour and its label.
			ClassGraphic.color = Colours.GetClassColour(prize.PrizeValue);
			ClassText.text = prize.PrizeValue;
			ProPackPrizeGraphic.gameObject.SetActive(value: true);
			break;
		}
		}
	}

	private void RequestSnapshot(string variantID)
	{
		// The render target is sized from the prize image's rect so the photo fits it.
		Vector2 renderTargetSize = CarPhotoStudio.GetRenderTargetSize(CarPrizeGraphic.rectTransform.sizeDelta);
		CarPhotoStudio.RequestSnapshot(renderTargetSize, variantID, CarPhotoStudio.eRenderCameras.MyCarsCameraSetup, delegate(bool success, Texture2D texture)
		{
			// The callback may arrive after the screen is destroyed, and Unity's overloaded ==
			// makes a destroyed component compare equal to null, so the check stops UI writes on a
			// dead screen.
			if (!(this == null) && success)
			{
				CarPrizeGraphic.gameObject.SetActive(value: true);
				// The sprite covers the whole texture, uses the image's pivot and 100 pixels per
				// unit.
				CarPrizeGraphic.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), CarPrizeGraphic.rectTransform.pivot, 100f, 0u, UnityEngine.SpriteMeshType.FullRect);
			}
		});
	}

	public void UI_OpenBox()
	{
		if (Processing)
		{
			return;
		}
		Processing = true;
		// The callback may run after this screen is gone, so every UI step below sits behind the
		// destroyed check.
		BankBoxManager.OpenBox(Mode, delegate(BankBoxPrize prize, bool error)
		{
			if (this == null)
			{
				Debug.LogWarning(Topic.Vault, "VaultSpinScreen has gone away - not updating UI");
			}
			else
			{
				if (prize == null)
				{
					// No prize and no error is treated as having no key of this tier: Bronze shows
					// a dialog, other tiers open BuyKeysScreen in the same Mode.
					if (!error)
					{
						if (Mode == BankBoxPrize.eBoxType.Bronze)
						{
							this.ShowDialogBox("InsufficientKeys");
						}
						else
						{
							ScreenManager.NewScreen<BuyKeysScreen>().Mode = Mode;
						}
					}
				}
				else
				{
					SetPopupData(prize);
					animator.SetTrigger("VaultOpen");
					AudioManager.PlaySfx(SFX.UI.VaultOpen);
				}
				// After a prize, Processing stays true, so the player has to go through
				// UI_NewBankBox before opening another box.
				if (error || prize == null)
				{
					Processing = false;
				}
				// Key count is refreshed after every reply, since opening may have spent a key.
				UpdateGraphicsAndKeyCount();
			}
		});
	}

	/// <summary>
	/// Draws a new box number, plays the closing animation, allows opening again and starts the
	/// currency cap dialog coroutine.
	/// </summary>
	public void UI_NewBankBox()
	{
		RandomiseBoxNumber();
		animator.SetTrigger("VaultClose");
		AudioManager.PlaySfx(SFX.UI.VaultNext);
		Processing = false;
		StartCoroutine(CurrencyCapDialog.ShowIfNeeded());
	}
}
