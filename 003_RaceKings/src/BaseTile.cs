/*
 * Provides a base for clickable image tiles, which hooks the button's click to a subclass action
 * in Awake and sizes the tile to its sprite, plus a divider that shows a text and at most one
 * icon.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class BaseTile : UiBehaviour
{
    public Image TileImage;
    public Button TileButton;

    protected abstract void ButtonAction();

    protected override void Awake()
    {
        TileButton.onClick.AddListener(ButtonAction);
    }
    
    public bool Interactable
    {
        set { TileButton.interactable = value; }
        get { return TileButton.interactable; }
    }

    protected void SetSprite(Sprite sprite)
    {
        TileImage.sprite = sprite;
        rectTransform.offsetMin = Vector2.zero;
        // With the anchors at one point, this makes the tile exactly the sprite's texture size;
        // e.g. a 64x32 rect gives a 64x32 tile.
        rectTransform.offsetMax = sprite.textureRect.size;
    }
}

public class EventDivider : MonoBehaviour
{
    [SerializeField]
    private Text Text;

    [SerializeField]
    private GameObject[] Icons;

    public enum Icon
    {
        None = -1,
        Calendar = 0,
        Community = 1,
    }

    public void Init(Icon icon, string textId)
    {
        Text.text = textId;
        int length = Icons.Length;
        for (int i = 0; i < length; i++)
        {
            // None (-1) matches no index, so it hides every icon.
            Icons[i].SetActive(i == (int)icon);
        }
    }
}
