/*
 * Instantiates a car number label from Resources, places it under a parent and shows the sprite
 * whose list index matches the number.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CarLabel : MonoBehaviour
{
  public Image Image;
  public List<Sprite> Sprites;

  public static CarLabel Create(Transform parent, Vector3 offset, Vector3 rotation, int number)
  {
    GameObject gameObject = Object.Instantiate(Resources.Load("CarLabel")) as GameObject;
    ((Object) gameObject).name = string.Format("CarLabel {0}", (object) number);
    // SetParent keeps the world position, so the offset is applied afterwards as a local position;
    // the rotation is set in world space.
    gameObject.transform.SetParent(parent);
    gameObject.transform.localPosition = offset;
    gameObject.transform.eulerAngles = rotation;
    CarLabel component = gameObject.GetComponent<CarLabel>();
    component.Initialise(number);
    return component;
  }

  public void Initialise(int number)
  {
    // A number out of range logs an error and leaves the prefab's sprite in place.
    if (number >= 0 && number < this.Sprites.Count)
      this.Image.sprite = this.Sprites[number];
    else
      Debug.LogError("Number {0} is out of range - must be between 0 and {1}", (object) number, (object) (this.Sprites.Count - 1));
  }
}
