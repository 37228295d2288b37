/*
 * Shows the post-race chat on the betting screen: ordinary messages stack in a list capped at
 * three bubbles, newest on top, while rematch messages go to a separate container where each new
 * one replaces the previous ones. Every bubble is cloned from a template prefab with its text set,
 * then parented by the caller. The rematch flag records whether the latest rematch bubble was a
 * proposal or acceptance rather than a refusal.
 */
using UnityEngine;
using UnityEngine.UI;

public class BettingScreenChat : MonoBehaviour
{
	[SerializeField]
	private BettingScreenChatBubble ChatBubbleTemplatePrefab;

	[SerializeField]
	private VerticalLayoutGroup ChatList;

	[SerializeField]
	private GameObject RematchMessageContainer;

	/// <summary>
	/// True after either a proposal or an acceptance bubble is shown, false after a refusal; it
	/// starts false.
	/// </summary>
	public bool IsShowingRematchAcceptedMessage { get; private set; }

	private readonly string[] REMATCH_PROPOSAL_STRINGS = 
	{
		"TEXT_BETTING_SCREEN_CHAT_REMATCH_PROPOSAL_1",
		"TEXT_BETTING_SCREEN_CHAT_REMATCH_PROPOSAL_2",
		"TEXT_BETTING_SCREEN_CHAT_REMATCH_PROPOSAL_3"
	};

	private readonly string[] REMATCH_ACCEPTED_STRINGS = 
	{
		"TEXT_BETTING_SCREEN_CHAT_REMATCH_ACCEPTED_1",
		"TEXT_BETTING_SCREEN_CHAT_REMATCH_ACCEPTED_2",
		"TEXT_BETTING_SCREEN_CHAT_REMATCH_ACCEPTED_3",
	};

    private readonly string[] REMATCH_DECLINED_STRINGS =
    {
        "TEXT_BETTING_SCREEN_CHAT_REMATCH_DECLINED_1",
        "TEXT_BETTING_SCREEN_CHAT_REMATCH_DECLINED_2",
        "TEXT_BETTING_SCREEN_CHAT_REMATCH_DECLINED_3",
    };

	public void NewMessage(string text)
	{
		GameObject chatBubble = CreateChatBubbleObject(text);

		var chatBubbles = ChatList.transform.GetChildren();
		// Trims before adding so the new bubble makes three; Destroy is deferred to the frame's
		// end, so the local list, not the live children, tracks the count. The last child is the
		// oldest because new bubbles go first.
		while (chatBubbles.Count >= 3)
		{
			Destroy(chatBubbles[chatBubbles.Count - 1].gameObject);
			chatBubbles.RemoveLast();
		}

		chatBubble.GetComponent<RectTransform>().pivot.SetX(ChatList.GetComponent<RectTransform>().pivot.x);

		// Passing false keeps the prefab's local layout instead of its world position.
		chatBubble.transform.SetParent(ChatList.transform, false);
		chatBubble.transform.SetAsFirstSibling();
	}

	public void ShowRematchAcceptedMessage(bool opponentRematching)
	{
		string message;

		// True picks an acceptance line, false a proposal line; the int Random.Range excludes its
		// max, so the index stays within the array.
		if (opponentRematching)
		{
            int index = Random.Range(0, REMATCH_ACCEPTED_STRINGS.Length);

            message = Language.Get(REMATCH_ACCEPTED_STRINGS[index]);
		}
		else
		{
            int index = Random.Range(0, REMATCH_PROPOSAL_STRINGS.Length);

			message = Language.Get(REMATCH_PROPOSAL_STRINGS[index]);
		}

		// Remove any other rematch accepted/decline message
		RemoveExistingRematchMessages();

		// Old bubbles are gathered before this one exists, so the clear can't remove the new
		// message.
		var chatBubble = CreateChatBubbleObject(message);
		chatBubble.GetComponent<RectTransform>().pivot.SetX(ChatList.GetComponent<RectTransform>().pivot.x);

		chatBubble.transform.SetParent(RematchMessageContainer.transform, false);

		IsShowingRematchAcceptedMessage = true;
	}

    public void ShowRematchRefusedMessage()
    {
        int index = Random.Range(0, REMATCH_DECLINED_STRINGS.Length);

        string message = Language.Get(REMATCH_DECLINED_STRINGS[index]);

        // Remove any other rematch accepted/decline message
        RemoveExistingRematchMessages();

        var chatBubble = CreateChatBubbleObject(message);
        chatBubble.GetComponent<RectTransform>().pivot.SetX(ChatList.GetComponent<RectTransform>().pivot.x);

        chatBubble.transform.SetParent(RematchMessageContainer.transform, false);

        IsShowingRematchAcceptedMessage = false;
    }

	private GameObject CreateChatBubbleObject(string text)
	{
		var obj = (GameObject)Instantiate(ChatBubbleTemplatePrefab.gameObject);

		var bubble = obj.GetComponent<BettingScreenChatBubble>();
		bubble.ChatBubbleText.text = text;

		return obj;
	}

	private void RemoveExistingRematchMessages()
	{
		var messages = RematchMessageContainer.GetComponentsInChildren<BettingScreenChatBubble>();

		foreach (var message in messages)
		{
			Destroy(message.gameObject);
		}
	}
}
