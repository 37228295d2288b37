using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ButtonAudio : MonoBehaviour
{
	[LimitTo(typeof(FabricEventName))]
	[SerializeField]
	SerializableEnum ClickSound = new SerializableEnum();

	void Start()
	{
		var button = GetComponent<Button>();
		// Without a Button nothing is registered, and this component does nothing.
		if (button == null)
		{
			return;
		}

		button.onClick.AddListener(() => AudioManager.PlaySfx(ClickSound));
	}
}

public class FabricEventName : Attribute
{
	// Define a class here rather than a string when limiting attributes like on ButtonAudio so we can get "namespace" from it
}
