// Stand-in for Unity's UnityEngine.UI.Button (no Unity here): onClick is a real event; nothing clicks it but the game's own calls.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Button : Selectable
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		// Listeners are added at run time and, as in Unity, not carried over to a copy.
		[NonSerialized] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get { return m_OnClick; }
			set { m_OnClick = value; }
		}
	}
}
