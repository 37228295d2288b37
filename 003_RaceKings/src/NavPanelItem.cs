/*
 * Serializable description of one navigation button, which NavPanel.Instantiate turns into a
 * NavPanelButton.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

[Serializable]
public class NavPanelItem
{
	public enum ePanelColour		{ White, Yellow, Green, Black, Blue }

	/// <summary>
	/// Loads values saved under the field name Label into LabelLine1.
	/// </summary>
	[FormerlySerializedAs("Label")]
	public string					LabelLine1;
	public Sprite					Icon;
	public ePanelColour				PanelColour;
	public KeyCode					KeyboardShortcut;
	public Button.ButtonClickedEvent	OnClick;
	
	public bool						Interactable					= true;
	public bool						Translate						= true;
}
