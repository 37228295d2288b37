/*
 * Two interchangeable sources of dialog settings, a plain object built in code and a MonoBehaviour
 * filled in the Inspector, both read by DialogBox.SetupDialog. ButtonText, ButtonActions,
 * ButtonCost and ButtonTranslate are parallel arrays where index i describes the same button, and
 * DestroyOnAction uses the same indices. The AddButton overloads keep those four arrays the same
 * length by adding one entry to each per call.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DialogBoxSettings : IDialogBoxSettings
{
    public DialogBoxSettings()
    {
    }

    public DialogBoxSettings(string title, string text)
    {
        Title = title;
        Text = text;
    }

    private bool _disableAutoTranslate;
    public bool DisableAutoTranslate
    {
        get { return _disableAutoTranslate; }
        set { _disableAutoTranslate = value; }
    }

    private string _title;
    public string Title
    {
        get { return _title; }
        set { _title = value; }
    }

    private string _text;
    public string Text
    {
        get { return _text; }
        set { _text = value; }
    }

    /// <summary>
    /// Empty rather than null, so DialogBox's analytics fall back to Text until a key is set.
    /// </summary>
    private string _untranslatedText = string.Empty;
    public string UntranslatedAnalyticsText
    { 
        get { return _untranslatedText; } 
        set { _untranslatedText = value; } 
    }

    private Sprite _image;
    public Sprite Image
    {
        get { return _image; }
        set { _image = value; }
    }

    [SerializeField]
    private string _prefabName = "DialogBox";
    public string PrefabName
    {
        get { return _prefabName; }
        set { _prefabName = value; }
    }

    private string[] _buttonText;
    public string[] ButtonText
    {
        get { return _buttonText; }
        set { _buttonText = value; }
    }

    private Button.ButtonClickedEvent[] _buttonActions;
    public Button.ButtonClickedEvent[] ButtonActions
    {
        get { return _buttonActions; }
        set { _buttonActions = value; }
    }

    private ButtonCostAndType[] _buttonCosts;
    public ButtonCostAndType[] ButtonCost
    {
        get { return _buttonCosts; }
        set { _buttonCosts = value; }
    }

    private bool[] _buttonTranslates;
    public bool[] ButtonTranslate
    {
        get { return _buttonTranslates; }
        set { _buttonTranslates = value; }
    }

    [SerializeField]
    private bool[] _destroyOnAction = { true };
    public bool[] DestroyOnAction
    {
        get { return _destroyOnAction; }
        set { _destroyOnAction = value; }
    }

    [SerializeField]
    private int _optionToTriggerOnBackButton = -1;
    public int OptionToTriggerOnBackButton
    {
        get { return _optionToTriggerOnBackButton; }
        set { _optionToTriggerOnBackButton = value; }
    }

    [SerializeField]
    private bool _isErrorMessage = false;
    public bool IsErrorMessage
    {
        get { return _isErrorMessage; }
        set { _isErrorMessage = value; }
    }

    [SerializeField]
    private DialogTestdroidAction _testdroidAction = DialogTestdroidAction.Nothing;
    public DialogTestdroidAction TestdroidAction
    {
        get { return _testdroidAction; }
        set { _testdroidAction = value; }
    }

    /// <summary>
    /// Adds a translated button with an empty click event; clicking it still closes the dialog by
    /// default.
    /// </summary>
    public void AddButton(string text)
    {
        AddButton(text, null, true);
    }

    public void AddUntranslatedButton(string text, UnityAction action = null)
    {
        AddButton(text, action, false);
    }

    /// <summary>
    /// Buttons without a price get cost 0 in Cash, so ButtonCost keeps an entry for every button.
    /// </summary>
    public void AddButton(string text, UnityAction action, bool translate = true)
    {
        this.AddButton(text, 0, Currency.eType.Cash, action, translate);
    }

    /// <summary>
    /// Each call grows all four parallel arrays by one, creating them on first use; a null action
    /// leaves an empty click event, so invoking it does nothing.
    /// </summary>
    public void AddButton(string text, long cost, Currency.eType type, UnityAction action, bool translate = true)
    {
        ButtonText = (ButtonText != null) ? ButtonText.Append(text) : new[] { text };
        Button.ButtonClickedEvent e = new Button.ButtonClickedEvent();
        if (action != null)
            e.AddListener(action);
        ButtonActions = (ButtonActions != null) ? ButtonActions.Append(e) : new[] { e };
        var cat = new ButtonCostAndType(cost, type);
        ButtonCost = (ButtonCost != null) ? ButtonCost.Append(cat) : new[] { cat };
        ButtonTranslate = (ButtonTranslate != null) ? ButtonTranslate.Append(translate) : new[] { translate };
    }
}

/// <summary>
/// Inspector-edited counterpart; its arrays are filled by hand, so keeping them aligned by index
/// rests on whoever edits the component.
/// </summary>
public class DialogBoxSettingsBehaviour : MonoBehaviour, IDialogBoxSettings
{
    public string Name;

    [SerializeField]
    private bool _disableAutoTranslate;
    public bool DisableAutoTranslate
    {
        get { return _disableAutoTranslate; }
        set { _disableAutoTranslate = value; }
    }

    [SerializeField]
    private string _title;
    public string Title
    {
        get { return _title; }
        set { _title = value; }
    }

    [SerializeField]
    private string _text;
    public string Text
    {
        get { return _text; }
        set { _text = value; }
    }

    [SerializeField]
    private string _untranslatedText;
    public string UntranslatedAnalyticsText
    {
        get { return _untranslatedText; }
        set { _untranslatedText = value; }
    }

    [SerializeField]
    private Sprite _image;
    public Sprite Image
    {
        get { return _image; }
        set { _image = value; }
    }

    [SerializeField]
    private string _prefabName = "DialogBox";
    public string PrefabName
    {
        get { return _prefabName; }
        set { _prefabName = value; }
    }

    [SerializeField]
    private string[] _buttonText;
    public string[] ButtonText
    {
        get { return _buttonText; }
        set { _buttonText = value; }
    }

    /// <summary>
    /// ButtonTranslate has no setter, so it can only be filled in the Inspector.
    /// </summary>
    [SerializeField]
    private bool[] _buttonTranslate;
    public bool[] ButtonTranslate
    {
        get { return _buttonTranslate; }
    }

    [SerializeField]
    private Button.ButtonClickedEvent[] _buttonActions;
    public Button.ButtonClickedEvent[] ButtonActions
    {
        get { return _buttonActions; }
        set { _buttonActions = value; }
    }

    [SerializeField]
    private ButtonCostAndType[] _buttonCosts;
    public ButtonCostAndType[] ButtonCost
    {
        get { return _buttonCosts; }
        set { _buttonCosts = value; }
    }

    [SerializeField]
    private bool[] _destroyOnAction = { true };
    public bool[] DestroyOnAction
    {
        get { return _destroyOnAction; }
        set { _destroyOnAction = value; }
    }

    [SerializeField]
    private int _optionToTriggerOnBackButton = -1;
    public int OptionToTriggerOnBackButton
    {
        get { return _optionToTriggerOnBackButton; }
        set { _optionToTriggerOnBackButton = value; }
    }

    [SerializeField]
    private bool _isErrorMessage = false;
    public bool IsErrorMessage
    {
        get { return _isErrorMessage; }
        set { _isErrorMessage = value; }
    }

    [SerializeField]
    private DialogTestdroidAction _testdroidAction = DialogTestdroidAction.Nothing;
    public DialogTestdroidAction TestdroidAction
    {
        get { return _testdroidAction; }
        set { _testdroidAction = value; }
    }
}
