/*
 * Every frame, including in edit mode, copies Desaturation into the green channel of the attached
 * Image's colour, looking up the Image until one is found.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class Desaturate : MonoBehaviour 
{
    [Range(0, 1)]
    public float Desaturation = 0;

    Image image;
    Color color;

    void Update()
    {
        if(image == null)
        {
            image = GetComponent<Image>();
        }
        if (image != null)
        {
            var col = image.color;
            col.g = Desaturation;
            image.color = col;
        }
    }
}
