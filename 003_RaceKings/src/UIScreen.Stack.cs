using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

// UIScreen's part that works through ScreenManager, the dialog boxes and the nav panels.
public abstract partial class UIScreen
{
	public enum eScreenNavPanel
	{
		Standard,
		Unskippable,
	}

	[SerializeField]
	private NavPanel[] NavPanels = new NavPanel[0];
	[SerializeField]
	private Transform NavPanelParent;

	public NavPanel CurrentNavPanel { get; private set; }

	protected virtual void Update()
	{
		if (ScreenManager.TopScreen == this && !IsScreenTransitioning())
		{
			HandleKeyPresses();
		}
	}

	protected virtual void HandleKeyPresses()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			OnAndroidBackButtonPressed();
			return;
		}

		if (CurrentNavPanel != null && CurrentNavPanel.NavPanelButtons != null)
		{
			CurrentNavPanel.HandleKeyPresses();
		}

		foreach (FieldInfo field in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
		{
			KeyboardShortcut shortcut = field.GetAttribute<KeyboardShortcut>();
			if (shortcut == null)
			{
				continue;
			}
			object value = field.GetValue(this);
			Button button = (value is NavPanelButton) ? (Button)(NavPanelButton)value : value as Button;
			if (button != null && button.ClickOnKey(shortcut.Key))
			{
				return;
			}
		}
	}

	// the navbar's back button
	public virtual void OnBackButtonPressed()
	{
		AudioManager.PlaySfx(SFX.UI.Back);
		UI_RemoveThisScreen();
	}

	// the device's back button: true when it was used
	public virtual bool OnAndroidBackButtonPressed()
	{
		if (!HasNavbar || !NavbarHasBackButton || IsScreenTransitioning())
		{
			return false;
		}
		OnBackButtonPressed();
		return true;
	}

	public bool IsScreenTransitioning()
	{
		return Transitioning || ScreenManager.Transitioning;
	}

	public UIScreen ScreenBelowUs()
	{
		int index = ScreenManager.ScreenStack.IndexOf(this);
		return (index > 0) ? ScreenManager.ScreenStack[index - 1] : null;
	}

	public void UI_RemoveThisScreen()
	{
		ScreenManager.RemoveScreen(this);
	}

	public void UI_CreateScreenAndRemoveThisScreen(string screenName)
	{
		ScreenManager.NewScreen(screenName);
		ScreenManager.RemoveScreen(this);
	}

	public void SetNavPanel(eScreenNavPanel navPanel)
	{
		SetNavPanel((int)navPanel);
	}

	// shows one of the screen's nav panels (in |parent|, or where the screen keeps them), taking down the one shown before
	public void SetNavPanel(int index, Transform parent = null, bool stretchAcrossParent = false)
	{
		if (CurrentNavPanel != null && CurrentNavPanel.InstantiatedPanel != null)
		{
			CurrentNavPanel.Uninstantiate();
		}
		CurrentNavPanel = NavPanels[index];
		GameObject panel = CurrentNavPanel.Instantiate(parent ?? NavPanelParent ?? transform);
		if (panel != null && stretchAcrossParent)
		{
			RectTransform rect = (RectTransform)panel.transform;
			rect.anchorMin = new Vector2(0f, rect.anchorMin.y);
			rect.anchorMax = new Vector2(1f, rect.anchorMax.y);
			rect.offsetMin = new Vector2(0f, rect.offsetMin.y);
			rect.offsetMax = new Vector2(0f, rect.offsetMax.y);
		}
	}

	public DialogBoxSettingsBehaviour GetDialogBoxSettings(string name)
	{
		foreach (DialogBoxSettingsBehaviour settings in GetComponentsInChildren<DialogBoxSettingsBehaviour>(true))
		{
			if (settings.Name == name)
			{
				return settings;
			}
		}
		Debug.LogError(Topic.UI, "Screen {0} has no dialog box settings called {1}", this.name.Quote(), name.Quote());
		return null;
	}

	// shows the dialog box set up on this screen under |name|
	public DialogBox ShowDialogBox(string name, int glowButton = -1)
	{
		DialogBoxSettingsBehaviour settings = GetDialogBoxSettings(name);
		return (settings != null) ? ShowDialogBox(settings, glowButton) : null;
	}

	// pushes a dialog box (its prefab named by the settings) and makes a button glow if asked
	public static DialogBox ShowDialogBox(IDialogBoxSettings settings, int glowButton = -1)
	{
		DialogBox dialog = ScreenManager.NewScreen<DialogBox>(false, true, settings.PrefabName);
		if (dialog == null)
		{
			return null;
		}
		dialog.SetupDialog(settings);
		if (glowButton > -1)
		{
			dialog.GlowButton(glowButton);
		}
		return dialog;
	}

	// pushes a dialog box of its own kind (its prefab named after the type)
	public static TDialog ShowDialogBox<TDialog>(IDialogBoxSettings settings) where TDialog : DialogBox
	{
		TDialog dialog = ScreenManager.NewScreen<TDialog>();
		if (dialog != null)
		{
			dialog.SetupDialog(settings);
		}
		return dialog;
	}

	// tells the player they can't afford it, offering the gold (|premium|) or cash shop
	protected void ShowInsufficientFundsPopup(bool premium, string textTag)
	{
		var settings = new DialogBoxSettings("TEXT_INSUFFICIENT_FUNDS", textTag)
		{
			PrefabName = "DialogBox_Blank",
			UntranslatedAnalyticsText = textTag,
			OptionToTriggerOnBackButton = 0,
		};
		settings.AddButton("TEXT_OK", () =>
		{
			AudioManager.PlaySfx(SFX.UI.Select);
		});
		settings.AddUntranslatedButton(Language.Format("TEXT_BUY_CASH_OR_GOLD", premium ? Language.Get("TEXT_GOLD") : Language.Get("TEXT_CASH")), () =>
		{
			AudioManager.PlaySfx(SFX.UI.Select);
			if (premium)
			{
				ScreenManager.NewScreen<IAPScreen>();
			}
			else
			{
				ScreenManager.NewScreen<CashConversionScreen>();
			}
		});
		ShowDialogBox(settings);
	}
}
