/*
 * On Start, shortens a Text's string when its preferred width exceeds MaxWidth, optionally ending
 * it with "...". It also runs in the editor.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
[ExecuteInEditMode]
public class TextTruncator : MonoBehaviour
{
    [SerializeField]
    private int MaxWidth;
    
    [SerializeField]
    private bool AddEllipsis;
    
    private Text textComponent;
   
    // Use this for initialization
    void Start()
    {
        textComponent = GetComponent<Text>();
        // A MaxWidth of 0 or less turns truncation off.
        if (textComponent != null && MaxWidth > 0)
        {
            Truncate();
        }
    }
 
    private void Truncate()
    {
        if (textComponent.preferredWidth > MaxWidth)
        {
            textComponent.horizontalOverflow = HorizontalWrapMode.Overflow;
            textComponent.verticalOverflow = VerticalWrapMode.Truncate;
            float ratio = textComponent.preferredWidth / this.MaxWidth ;
            string content = textComponent.text;            
            //Truncate the content to an acceptable length.
            int maxLength = Mathf.FloorToInt(content.Length / ratio);
            if (this.AddEllipsis)
            {
                maxLength--;
            }
            content= content.Substring(0, maxLength) + ((this.AddEllipsis) ? "..." : string.Empty);            
            textComponent.text = content;
        }
    }    
}
