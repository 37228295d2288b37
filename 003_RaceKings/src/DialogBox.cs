/*
 * Shows a modal message screen whose title, body, image and buttons come from an
 * IDialogBoxSettings passed to SetupDialog, which must run before the buttons, the back keys or
 * Focused are used. SetupDialog picks one of three button layouts, fills ActiveButtons, and
 * resolves every text through TranslateText against the screen beneath the dialog. Clicks, the
 * Return key and the back buttons all end in PerformAction, which runs the matching ButtonActions
 * entry and then removes the screen unless DestroyOnAction says otherwise. The settings object is
 * kept by reference and read again on every action, so changes made to it after setup affect later
 * clicks.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DialogBox: UIScreen
{
    /// <summary>
    /// Index run by PerformButtonAction when a multi-button dialog gets a back press; it is set on
    /// this component rather than taken from the settings, and any negative value leaves the dialog
    /// open.
    /// </summary>
    [Header("DialogBox")]
    [SerializeField]
    private int OptionToTriggerOnBackButton;
    [SerializeField]
    private Text Title;
    [SerializeField]
    private Image ImageContent;
    [SerializeField]
    private Text TextContent;
    [SerializeField]
    private Transform DialogArea;
    [SerializeField]
    private GameObject ButtonRoot;
    [SerializeField]
    private Text TapToContinue;
    [SerializeField]
    private Button TapButton;
    public InputField InputField;
    public Text ErrorMessage;

    /// <summary>
    /// Buttons in the order of Settings.ButtonText; it stays null when the settings have no button
    /// labels, and never holds more entries than there are labels.
    /// </summary>
    public Button[] ActiveButtons { get; private set; }

    protected override void Start()
    {
        base.Start();
        AudioManager.PlaySfx(SFX.UI.MessageAppear);
    }

    protected override void HandleKeyPresses()
    {
        base.HandleKeyPresses();

        // Return presses the single tap-anywhere button when that layout is in use, otherwise the
        // last active button, so in a two-button dialog it runs index 1; with ActiveButtons null
        // or empty it does nothing.
        if (Input.GetKeyDown(KeyCode.Return))
        {
            if (TapToContinue != null && Settings.ButtonText != null && Settings.ButtonText.Length == 1)
            {
                PerformAction(0);
            }
            else if (ActiveButtons != null && ActiveButtons.Length > 0)
            {
                PerformAction(ActiveButtons.Length - 1);
            }
        }
    }

    /// <summary>
    /// Kept for the dialog's lifetime; PerformAction, Focused and TranslateText all read it, so
    /// they depend on SetupDialog having run first.
    /// </summary>
    private IDialogBoxSettings Settings;
    public void SetupDialog(IDialogBoxSettings settings)
    {
        Settings = settings;

        // The dialog is expected to be on top of the stack, so the entry just below it becomes the
        // target for {Name} placeholders; with fewer than two screens the target is null and
        // TranslateText skips translation entirely.
        List<UIScreen> screenStack = ScreenManager.ScreenStack;
        UIScreen underScreen = screenStack.Count < 2 ? null : screenStack[screenStack.Count - 2];

        // With no labels the button row is hidden and the tap prompt emptied, and ActiveButtons
        // stays null.
        if (Settings.ButtonText == null || Settings.ButtonText.Length <= 0)
        {
            if (ButtonRoot != null)
            {
                ButtonRoot.SetActive(false);
            }
            if (TapToContinue != null)
            {
                TapToContinue.text = string.Empty;
            }
        }
        else if (TapToContinue != null && Settings.ButtonText.Length == 1)
        {
            if (ButtonRoot != null)
            {
                ButtonRoot.SetActive(false);
            }
            // A missing or empty ButtonTranslate array means translate; only an explicit false
            // keeps the label as written.
            if (settings.ButtonTranslate == null
                || settings.ButtonTranslate.Length <= 0
                || settings.ButtonTranslate[0])
            {
                TapToContinue.text = TranslateText(Settings.ButtonText[0], underScreen, true);
            }
            else
            {
                TapToContinue.text = Settings.ButtonText[0];
            }

            // A transparent button is created over DialogArea so a tap anywhere in it runs
            // Action1; zero-to-one anchors with zero offsets stretch it to the parent's edges.
            var go = new GameObject("TapButton");
            var butt = go.AddComponent<Button>();
            var rt = go.AddComponent<RectTransform>();
            rt.SetParent(DialogArea, false);
            rt.anchorMax = Vector2.one;
            rt.anchorMin = Vector2.zero;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            butt.onClick.AddListener(Action1);
            go.layer = DialogArea.gameObject.layer;
            // The clear Image gives the button a graphic for UI raycasts, so it still receives
            // taps while invisible.
            var img = go.AddComponent<Image>();
            img.color = Color.clear;
            ActiveButtons = new Button[1];
            ActiveButtons[0] = butt;
        }
        else
        {
            if (ButtonRoot != null)
            {
                if (TapToContinue != null)
                {
                    TapToContinue.gameObject.SetActive(false);
                }

                // Only active child buttons are used, matched to labels by position; with three
                // buttons and two labels buttonCount is 2 and the third button gets no label and
                // no ActiveButtons entry.
                Button[] buttons = ButtonRoot.transform.GetComponentsInChildren<Button>(false);
                int buttonCount = Mathf.Min(buttons.Length, Settings.ButtonText.Length);
                ActiveButtons = new Button[buttonCount];
                for (int i=0; i<buttonCount; i++)
                {
                    Button button = buttons[i];
                    var layout = button.transform.GetComponentInChildren<HorizontalLayoutGroup>(true);
                    if (layout != null)
                    {
                        var layoutPrice = layout.transform.GetComponentInChildren<CurrencyLozenge>(true);
                        // A price is shown only when a cost entry exists for this index and the
                        // button has a CurrencyLozenge under its HorizontalLayoutGroup.
                        if (settings.ButtonCost != null
                            && settings.ButtonCost.Length > i
                            && layoutPrice != null)
                        {
                            layoutPrice.DisplayCurrency(settings.ButtonCost[i].Cost, settings.ButtonCost[i].Type, settings.ButtonCost[i].Scale);
                        }
                    }

                    if (settings.ButtonTranslate == null
                        || settings.ButtonTranslate.Length <= i
                        || settings.ButtonTranslate[i])
                    {
                        button.GetComponentInChildren<Text>().text = TranslateText(settings.ButtonText[i], underScreen, true);
                    }
                    else
                    {
                        button.GetComponentInChildren<Text>().text = settings.ButtonText[i];
                    }
                    ActiveButtons[i] = button;
                }
            }
            else
            {
                // Without a ButtonRoot the buttons come from CurrentNavPanel, whose
                // NavPanelButtons are taken in label order and stored in ActiveButtons.
                SetNavPanel(settings.ButtonText.Length - 1, DialogArea, true);
                ActiveButtons = new Button[settings.ButtonText.Length];
                for (int i = 0; i < settings.ButtonText.Length; i++)
                {
                    // Unlike the ButtonRoot branch, a non-null ButtonTranslate array shorter than
                    // the labels leaves the extra labels untranslated; only a null array
                    // translates them all.
                    if (settings.ButtonTranslate == null || (settings.ButtonTranslate.Length > i && settings.ButtonTranslate[i]))
                    {
                        CurrentNavPanel.NavPanelButtons[i].SetText(TranslateText(settings.ButtonText[i], underScreen, true));
                    }
                    else
                    {
                        CurrentNavPanel.NavPanelButtons[i].SetText(settings.ButtonText[i]);
                    }

                    if (settings.ButtonCost != null
                        && settings.ButtonCost.Length > i)
                    {
                        CurrentNavPanel.NavPanelButtons[i].SetButtonCost(
                            settings.ButtonCost[i].Cost, settings.ButtonCost[i].Type, settings.ButtonCost[i].Scale);
                    }
                    
                    ActiveButtons[i] = CurrentNavPanel.NavPanelButtons[i];
                }
            }
        }

        // Title and button labels are upper-cased, while the body text keeps its case.
        if (Title != null)
        {
            Title.text = TranslateText(settings.Title, underScreen, true);
        }
        if (TextContent != null)
        {
            TextContent.text = TranslateText(settings.Text, underScreen, false);
        }

        if (ImageContent != null)
        {
            if (settings.Image != null)
            {
                ImageContent.sprite = settings.Image;
                ImageContent.gameObject.SetActive(true);

                // Sprites taller than wide get the parent's height as minimum height, others get
                // it as minimum width; a 200x100 sprite in a 300-high parent gets minWidth 300.
                LayoutElement layoutEl = ImageContent.GetOrAddComponent<LayoutElement>();

                var parentRT = ImageContent.transform.parent as RectTransform;

                float height = parentRT.rect.height;
                if (settings.Image.rect.height > settings.Image.rect.width)
                {
                    layoutEl.minHeight = height;
                }
                else
                {
                    layoutEl.minWidth = height;
                }
            }
            else
            {
                ImageContent.gameObject.SetActive(false);
            }
        }
        // The first Canvas found among this dialog's children is moved to the "Overlay" sorting
        // layer.
        var canvas = GetComponentInChildren<Canvas>();
        canvas.sortingLayerName = "Overlay";

        // Error dialogs report the untranslated key; other dialogs report that key when it is set,
        // or else the raw Text from the settings.
        if (settings.IsErrorMessage)
        {
            AnalyticsManager.OnErrorMessageDisplayed(settings.UntranslatedAnalyticsText);
        }
        else if (string.IsNullOrEmpty(settings.UntranslatedAnalyticsText))
        {
            AnalyticsManager.OnUserMessageDisplayed(settings.Text);
        }
        else
        {
            AnalyticsManager.OnUserMessageDisplayed(settings.UntranslatedAnalyticsText);
        }
    }

    public override void Focused(bool nowFocused)
    {
        if (!nowFocused)
        {
            return;
        }

        // Runs only on gaining focus; Button0 queues a click on the first active button for the
        // automation helper.
        switch(Settings.TestdroidAction)
        {
            case DialogTestdroidAction.Nothing:
                break;
            case DialogTestdroidAction.Button0:
                Testdroid.ClickWhenPossible(ActiveButtons[0]);
                break;
            default:
                Testdroid.Error("Unknown DialogTestdroidAction {0}", Settings.TestdroidAction);
                break;
        }
    }

    /// <summary>
    /// These input helpers all act on the public InputField and need it assigned.
    /// </summary>
    public void SetInputCharacterLimit(int limit)
    {
        InputField.characterLimit = limit;
    }

    public void SetInputText(string text)
    {
        InputField.text = text ?? string.Empty;
    }

    public int InputCaretPosition
    {
        get { return InputField.caretPosition; }
        set { InputField.caretPosition = value; }
    }

    public void ActivateInputOnDevice()
    {
    }

    public void SetInputOnChangeEvent(UnityAction<string> callback)
    {
        InputField.onValueChanged.AddListener(callback);
    }

    /// <summary>
    /// Parameterless entry points for click events, mapping to indices 0, 1 and 2.
    /// </summary>
    public void Action1()
    {
        PerformAction(0);
    }

    public void Action2()
    {
        PerformAction(1);
    }

    public void Action3()
    {
        PerformAction(2);
    }

    /// <summary>
    /// Closing defaults to true and is overridden only when DestroyOnAction has an entry for this
    /// index; with DestroyOnAction = {false}, index 0 leaves the dialog open while index 1 still
    /// closes it. The action runs before the screen is removed.
    /// </summary>
    private void PerformAction(int index)
    {
        bool destroy = true;
        if (Settings.DestroyOnAction != null && index <= Settings.DestroyOnAction.Length - 1)
        {
            destroy = Settings.DestroyOnAction[index];
        }
        // An index without a ButtonActions entry runs nothing but still closes the dialog when
        // destroy is true.
        var actions = Settings.ButtonActions;
        if (actions != null && actions.Length > index)
        {
            actions[index].Invoke();
        }

        if (destroy)
        {
            // the user chose an option - either they have done soemthing or decided to go away
            // either way we're done
            UI_RemoveThisScreen();
        }
    }

    /// <summary>
    /// The argument indexes ActiveButtons, so it must be below their count.
    /// </summary>
    public void GlowButton(int button)
    {
        ScreenManager.MakeAreaGlow(ActiveButtons[button]);
    }

    /// <summary>
    /// Resolves text in three steps: localisation through Language.Get unless auto-translate is off
    /// or there is no target, then {Name} placeholders read from the target, then optional
    /// upper-casing. Null or empty input gives an empty string.
    /// </summary>
    private string TranslateText(string text, object target, bool toUpper)
    {
        if (string.IsNullOrEmpty(text)) { return string.Empty; }
        string translatedText = (Settings.DisableAutoTranslate || target == null) ? text : Language.Get(text);

        // Placeholders are filled by reflection on the target's type, trying a public property,
        // then a parameterless public method, then a public field; a name matching none stays as
        // {Name}. For "Win {Prize}!" with a Prize property of 500, the loop appends "Win ", then
        // "500", and the tail "!" gives "Win 500!".
        if ((translatedText.IndexOfAny(new[] { '{', '}' }) >= 0) && !Settings.DisableAutoTranslate && target != null)
        {
            var builder = new StringBuilder();
            int valueStart = -1,
                valueEnd = -1,
                lastValueEnd = 0;
            Type targetType = target.GetType();

            while (true)
            {
                valueStart = translatedText.IndexOf('{', lastValueEnd);
                valueEnd = translatedText.IndexOf('}', lastValueEnd);
                // Scanning stops and keeps the rest verbatim when no further brace pair is found
                // or the next '}' comes before the next '{'.
                if (valueStart == -1 || valueEnd == -1 || valueEnd < valueStart)
                {
                    builder.Append(translatedText.Substring(lastValueEnd));
                    break;
                }

                string valueName = translatedText.Substring(valueStart + 1, valueEnd - valueStart - 1);
                int dummy;
                // A numeric name such as {0} marks a format string, so the whole translated text
                // is returned at once, without substitution and without the upper-casing below.
                if (int.TryParse(valueName, out dummy))
                {
                    return translatedText;
                }

                builder.Append(translatedText.Substring(lastValueEnd, valueStart - lastValueEnd));

                PropertyInfo prop = targetType.GetProperty(valueName);
                if (prop != null)
                {
                    builder.Append(prop.GetValue(target, null).ToString());
                }
                else
                {
                    MethodInfo method = targetType.GetMethod(valueName);
                    if (method != null)
                    {
                        builder.Append(method.Invoke(target, null));
                    }
                    else
                    {
                        FieldInfo field = targetType.GetField(valueName);
                        if (field != null)
                        {
                            builder.Append(field.GetValue(target).ToString());
                        }
                        else
                        {
                            builder.AppendFormat("{{{0}}}", valueName);
                        }
                    }
                }

                lastValueEnd = valueEnd + 1;
            }

            translatedText = builder.ToString();
        }

        if (toUpper)
        {
            return translatedText.ToUpper();
        }
        else
        {
           return translatedText;
        }
    }

    /// <summary>
    /// Called when the touch screen back button and P31 Debug menu back button is pressed
    /// </summary>
    public override void OnBackButtonPressed()
    {
        // The result is discarded here, so a multi-button dialog with no back option simply stays
        // open.
        PerformButtonAction();
    }

    /// <summary>
    /// Called when the hardware back button on android is pressed
    /// </summary>
    public override bool OnAndroidBackButtonPressed()
    {
        // Returns false both while the screen is transitioning and when a button action was
        // performed; only when nothing was performed does it remove the dialog itself and return
        // true.
        if (IsScreenTransitioning() || PerformButtonAction())
        {
            return false;
        }
        ScreenManager.RemoveScreen(this);
        return true;
    }

    /// <summary>
    /// Returns true only when an action was performed; a null Settings or ButtonActions removes the
    /// dialog directly and returns false.
    /// </summary>
    public bool PerformButtonAction()
    {
        if (Settings == null)
        {
            Debug.LogWarning(Topic.UI, "Settings is null in DialogBox.OnBackButtonPressed()");
            ScreenManager.RemoveScreen(this);
            return false;
        }
        Button.ButtonClickedEvent[] actions = Settings.ButtonActions;
        if (actions == null)
        {
            Debug.LogWarning(Topic.UI, "Settings.ButtonActions is null in DialogBox.OnBackButtonPressed()");
            ScreenManager.RemoveScreen(this);
            return false;
        }

        // 1 button dialogs perform that button's action no matter what gets pressed
        if (actions.Length == 1)
        {
            PerformAction(0);
            return true;
        }

        // multi-button dialogs perform the CancelIndex action
        else if (OptionToTriggerOnBackButton > -1)
        {
            PerformAction(OptionToTriggerOnBackButton);
            return true;
        }

        //  otherwise the dialog is not closed

        return false;
    }

    /// <summary>
    /// Opens a fixed web page, and only when running inside the editor.
    /// </summary>
    public void UI_NeverGonnaGiveYouUp()
    {
        if (Application.isEditor)
        {
            Application.OpenURL("https://www.youtube.com/watch?v=dQw4w9WgXcQ");
        }
    }
}
