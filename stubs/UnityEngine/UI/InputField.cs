// Stand-in for Unity's UnityEngine.UI.InputField (no Unity here): no keyboard reaches it; setting text keeps it within characterLimit and fires onValueChanged.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class InputField : Selectable
	{
		[Serializable]
		public class SubmitEvent : UnityEvent<string> { }

		[Serializable]
		public class OnChangeEvent : UnityEvent<string> { }

		[SerializeField] protected string m_Text = string.Empty;
		[SerializeField] int m_CharacterLimit = 0;
		[NonSerialized] SubmitEvent m_OnEndEdit = new SubmitEvent();
		[NonSerialized] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		int m_CaretPosition;
		bool m_HasFocus;

		public string text
		{
			get { return m_Text; }
			set
			{
				string newText = value ?? string.Empty;
				if (m_CharacterLimit > 0 && newText.Length > m_CharacterLimit)
					newText = newText.Substring(0, m_CharacterLimit);
				if (m_Text == newText)
					return;
				m_Text = newText;
				m_CaretPosition = Math.Min(m_CaretPosition, m_Text.Length);
				m_OnValueChanged.Invoke(m_Text);
			}
		}

		public int characterLimit
		{
			get { return m_CharacterLimit; }
			set
			{
				m_CharacterLimit = Math.Max(0, value);
				text = m_Text;
			}
		}

		public int caretPosition
		{
			get { return m_CaretPosition; }
			set { m_CaretPosition = Math.Clamp(value, 0, m_Text.Length); }
		}

		public SubmitEvent onEndEdit
		{
			get { return m_OnEndEdit; }
			set { m_OnEndEdit = value; }
		}

		public OnChangeEvent onValueChanged
		{
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}

		public bool isFocused { get { return m_HasFocus; } }

		public void ActivateInputField()
		{
			m_HasFocus = true;
		}

		public void DeactivateInputField()
		{
			m_HasFocus = false;
		}
	}
}
