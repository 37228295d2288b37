/*
 * Builds a panel of buttons at runtime from serialized NavPanelItem entries and routes keyboard
 * shortcuts to them. Instantiate must run before HandleKeyPresses, since it fills NavPanelButtons
 * in the same order as NavPanelItems and the shortcut loop indexes both arrays together.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class NavPanel : MonoBehaviour
{
	[SerializeField]	private NavPanelItem[] NavPanelItems;
	[SerializeField]	private int Height = 104;

	public	NavPanelButton[]	NavPanelButtons				{ get; private set; }
	public	GameObject			InstantiatedPanel			{ get; private set; }
	
	public GameObject Instantiate( Transform parent )
	{
		// With no items no panel is made and null is returned, and InstantiatedPanel and
		// NavPanelButtons keep their previous values.
		if( NavPanelItems.Length == 0 ) { return null; }

		// Main panel
		GameObject panel = Object.Instantiate( Resources.Load<GameObject>( "NavPanel/Nav Panel" ) );
		((RectTransform)panel.transform).sizeDelta = new Vector2( 0, Height );
		if( parent )
		{
			panel.transform.SetParent( parent, false );
		}

		// Buttons
		GameObject				buttonResource		= Resources.Load<GameObject>( "NavPanel/Nav Button" );
		NavPanelButtons		= new NavPanelButton[NavPanelItems.Length];
		for( int nI = 0; nI < NavPanelItems.Length; ++nI )
		{
			NavPanelItem	npi				= NavPanelItems[nI];
			GameObject		button			= Object.Instantiate( buttonResource );
			NavPanelButton	nav				= button.GetComponent<NavPanelButton>();
			// With Translate set the label is a language key, looked up and upper-cased; an empty
			// label leaves the prefab's text unchanged.
			if( npi.Translate )
			{
				if( !string.IsNullOrEmpty( npi.LabelLine1 ) )
				{
					nav.SetText( Language.Get( npi.LabelLine1 ).ToUpper() );
				}
			}
			else
			{
				if( !string.IsNullOrEmpty( npi.LabelLine1 ) )
				{
					nav.SetText( npi.LabelLine1 );
				}
			}
			nav.SetBackgroundColour( npi.PanelColour );
			nav.onClick				= npi.OnClick;
			nav.interactable		= npi.Interactable;
			
			button.transform.SetParent( panel.transform, false );
			NavPanelButtons[nI]		= nav;
		}
		InstantiatedPanel			= panel;
		return panel;
	}

	public void Uninstantiate()
	{
		Object.Destroy( InstantiatedPanel );
		InstantiatedPanel = null;
	}
	
	/// <summary>
	/// The array is new but the items are shared objects, so later edits to an item affect both
	/// owners.
	/// </summary>
	public void CopyNavPanels( NavPanelItem[] items )
	{
		NavPanelItems = new NavPanelItem[items.Length];
		for( int i = 0; i < items.Length; ++i )
		{
			NavPanelItems[i] = items[i];
		}
	}

	public void HandleKeyPresses()
	{
		for( int nI = 0, count = NavPanelItems.Length; nI < count; ++nI )
		{
			Button button = NavPanelButtons[nI];
			button.ClickOnKey( NavPanelItems[nI].KeyboardShortcut );
		}
	}
}
