/*
 * Wraps the Button in the NavPanel button prefab, adding a one-line label, five selectable
 * background colours, an optional currency cost and a video-minutes lozenge. The Inheritance
 * region forwards interactable, colors and onClick to the inner Button, and the implicit
 * conversion lets this component be passed wherever a Button is expected.
 */
using UnityEngine;
using UnityEngine.UI;

public class NavPanelButton : MonoBehaviour
{	
	[SerializeField]	private Button Button;
	[SerializeField]	private Text LabelLine1;
	[SerializeField]	private GameObject WhiteBackground;
	[SerializeField]	private GameObject GreenBackground;
	[SerializeField]	private GameObject YellowBackground;
	[SerializeField]	private GameObject BlackBackground;
	[SerializeField]	private GameObject BlueBackground;
	[SerializeField]	private CurrencyLozenge ButtonCost;
	[SerializeField]	private GameObject VideoLozenge;
	[SerializeField]	private Text VideoLozengeText;

	public void Update()
	{
		// Managing label visibility so the panel happily resizes to the right dims
		if (LabelLine1 && LabelLine1.IsActive() && string.IsNullOrEmpty(LabelLine1.text))
		{
			LabelLine1.gameObject.SetActive(false);
		}
		else if (LabelLine1 && !LabelLine1.IsActive() && !string.IsNullOrEmpty(LabelLine1.text))
		{
			LabelLine1.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Hides every assigned background, then shows the requested one and makes it the button's
	/// target graphic so the Button's colour tint applies to the visible background. An unassigned
	/// background logs a warning naming this object and its parent UIScreen, and leaves every
	/// background hidden.
	/// </summary>
	public void SetBackgroundColour( NavPanelItem.ePanelColour newPanelColour )
	{
		if( WhiteBackground )	{ WhiteBackground.SetActive( false ); }
		if( GreenBackground )	{ GreenBackground.SetActive( false ); }
		if( YellowBackground )	{ YellowBackground.SetActive( false ); }
		if( BlackBackground )	{ BlackBackground.SetActive( false ); }
		if( BlueBackground )	{ BlueBackground.SetActive( false ); }
		
		switch( newPanelColour )
		{
			case NavPanelItem.ePanelColour.White:
				if( WhiteBackground )
				{
					WhiteBackground.SetActive( true );
					Button.targetGraphic = WhiteBackground.GetComponent<Image>();
				}
				else
				{
					Debug.LogWarning( Topic.Screens, "WAT: We tried to switch the background colour of {0} (in screen {1}) to WhiteBackground, but it isn't assigned in the inspector.", gameObject.name, GetComponentInParent<UIScreen>().name );
				}
				break;
			case NavPanelItem.ePanelColour.Yellow:
				if( YellowBackground )
				{
					YellowBackground.SetActive( true );
					Button.targetGraphic = YellowBackground.GetComponent<Image>();
				}
				else
				{
					Debug.LogWarning( Topic.Screens, "WAT: We tried to switch the background colour of {0} (in screen {1}) to YellowBackground, but it isn't assigned in the inspector.", gameObject.name, GetComponentInParent<UIScreen>().name );
				}
				break;
			case NavPanelItem.ePanelColour.Green:
				if( GreenBackground )
				{
					GreenBackground.SetActive( true );
					Button.targetGraphic = GreenBackground.GetComponent<Image>();
				}
				else
				{
					Debug.LogWarning( Topic.Screens, "WAT: We tried to switch the background colour of {0} (in screen {1}) to GreenBackground, but it isn't assigned in the inspector.", gameObject.name, GetComponentInParent<UIScreen>().name );
				}
				break;
			case NavPanelItem.ePanelColour.Black:
				if( BlackBackground )
				{
					BlackBackground.SetActive( true );
					Button.targetGraphic = BlackBackground.GetComponent<Image>();
				}
				else
				{
					Debug.LogWarning( Topic.Screens, "WAT: We tried to switch the background colour of {0} (in screen {1}) to BlackBackground, but it isn't assigned in the inspector.", gameObject.name, GetComponentInParent<UIScreen>().name );
				}
				break;
			case NavPanelItem.ePanelColour.Blue:
				if( BlueBackground )
				{
					BlueBackground.SetActive( true );
					Button.targetGraphic = BlueBackground.GetComponent<Image>();
				}
				else
				{
					Debug.LogWarning( Topic.Screens, "WAT: We tried to switch the background colour of {0} (in screen {1}) to BlueBackground, but it isn't assigned in the inspector.", gameObject.name, GetComponentInParent<UIScreen>().name );
				}
				break;
		}
	}

	/// <summary>
	/// Passes value, type and scale to the cost lozenge; does nothing when no lozenge is assigned.
	/// </summary>
	public void SetButtonCost( long value, Currency.eType type = Currency.eType.Cash, bool scale = true )
	{
		if( ButtonCost )
		{
			ButtonCost.DisplayCurrency( value, type, scale );
		}
	}

	/// <summary>
	/// Shows the video lozenge and fills it with the minute count formatted by the
	/// TEXT_MINUTES_ABBREVIATED language string.
	/// </summary>
	public void SetVideoMinutes( int minutes )
	{
		VideoLozenge.SetActive( true );
		VideoLozengeText.text = Language.Format( "TEXT_MINUTES_ABBREVIATED", minutes );
	}

	/// <summary>
	/// Reads back the value the lozenge currently shows, or 0 when no lozenge is assigned.
	/// </summary>
	public long GetCurrentButtonCost()
	{
		if( ButtonCost )
		{
			return ButtonCost.CurrentlyDisplayedValue;
		}
		else
		{
			return 0;
		}
	}

	#region Inheritance
	/// <summary>
	/// These forward straight to the wrapped Button, so the state lives there rather than on this
	/// component.
	/// </summary>
	public bool interactable						{ get { return Button.interactable; }									set { Button.interactable = value; } }
	public ColorBlock colors						{ get { return Button.colors; }											set { Button.colors = value; } }
	public Button.ButtonClickedEvent onClick		{ get { return Button.onClick; }										set { Button.onClick = value; } }
	/// <summary>
	/// NavPanel.HandleKeyPresses relies on this when it assigns NavPanelButtons elements to Button
	/// variables.
	/// </summary>
	public static implicit operator Button( NavPanelButton button )	{ return button.Button; }
	#endregion
	
	/// <summary>
	/// An empty string also makes Update hide the label on the next frame.
	/// </summary>
	public void SetText( string text )
	{
		LabelLine1.text = text;
	}
}
