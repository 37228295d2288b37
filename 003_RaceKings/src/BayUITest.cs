/*
 * Exercises UI image handling. It duplicates the three source images, deletes the newest one, and
 * jiggles images showing the sprite named goat1 for five seconds. A text label shows the image
 * count.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class BayUITest : MonoBehaviour 
{
	public Canvas Canvas;
	public Image Image1, Image2, Image3;
	public Text Text;
	public List<Image> Images;

	float GoatMoveTimer;

	// Use this for initialization
	void Start () 
	{
		// Start rebuilds the list from the three source images, replacing any inspector contents.
		Images = new List<Image>();
		Images.Add(Image1);
		Images.Add(Image2);
		Images.Add(Image3);
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(GoatMoveTimer > 0.0f)
		{
			GoatMoveTimer -= Time.deltaTime;

			// The offsets are added every frame rather than set, so goat images drift along a
			// sine-driven path while the timer runs.
			Vector3 randomizeValue = new Vector3(Mathf.Sin(Time.realtimeSinceStartup * 2.0f), Mathf.Sin(Time.realtimeSinceStartup * 3.0f), Mathf.Sin(Time.realtimeSinceStartup * 4.0f));

			foreach(Image image in Images)
			{
				if(image.sprite.name == "goat1")
				{
					image.transform.localPosition += randomizeValue;
				}
			}
		}
	}

	public void OnClick()
	{
		ShowSpriteInfo(Image1.sprite);
		ShowSpriteInfo(Image2.sprite);
		ShowSpriteInfo(Image3.sprite);
	}

	public void OnClickDupeGoat1()
	{
		DupeImage(Image1);
	}

	public void OnClickDupeGoat2()
	{
		DupeImage(Image2);
	}

	public void OnClickDupeGoat3()
	{
		DupeImage(Image3);
	}

	public void OnClickDeleteLastImage()
	{ 
		Image image = Images[Images.Count - 1];
		Images.Remove(image);
		DestroyImmediate(image);

		Text.text = ("Images: " + Images.Count);
	}

	public void OnClickMoveGoats()
	{
		GoatMoveTimer = 5.0f;
	}

	public void OnClickDupeText()
	{

	}

	void DupeImage(Image i)
	{
		GameObject image = Instantiate(i.gameObject);
		// The copy gets the source's parent so it stays in the same UI hierarchy.
		image.transform.parent = i.transform.parent;
		// Each copy sits 5 units higher per listed image. With 3 images, the copy lands 15 units
		// above its source.
		image.transform.localPosition = i.transform.localPosition + new Vector3(0.0f, Images.Count * 5.0f, 0.0f);
		image.transform.localRotation = i.transform.localRotation;
		image.transform.localScale = i.transform.localScale;
		Images.Add(image.GetComponent<Image>());

		Text.text = ("Images: " + Images.Count);
	}

	void ShowSpriteInfo(Sprite sprite)
	{
		if(sprite.packed)
		{
		}
	}
}
