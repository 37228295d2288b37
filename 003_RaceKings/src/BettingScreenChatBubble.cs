/*
 * Holds the text component that the chat fills when it clones a bubble.
 */
using UnityEngine;
using UnityEngine.UI;

public class BettingScreenChatBubble : MonoBehaviour
{
	public Text ChatBubbleText;
}
