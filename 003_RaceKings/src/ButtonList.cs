/*
 * Builds a row or column of buttons by cloning a hidden template, with optional radio-style
 * selection that colours the selected button's text. SetCount must run before the Add calls
 * because it sets the step and the first offset. SetCallback then attaches click handlers by
 * index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ButtonList : MonoBehaviour
{
  private List<Button> Buttons = new List<Button>();
  private int CurrentSelection = -1;
  public Button TemplateButton;
  public Vector2 Spacing;
  public bool Centre;
  public bool SelectionGroup;
  public int DefaultButton;
  public Color SelectedTextColour = Color.red;
  public Color DeselectedTextColour = Color.black;
  private Vector2 Step;
  private Vector2 NextOffset;

  public Button this[int index]
  {
    get
    {
      return this.Buttons[index];
    }
  }

  private void Awake()
  {
    this.TemplateButton.gameObject.SetActive(false);
  }

  public void SetCount(int count)
  {
    // The signs of Spacing are ignored: buttons always step right by x and down by y.
    this.Step = new Vector2(Mathf.Abs(this.Spacing.x), -Mathf.Abs(this.Spacing.y));
    if (this.Centre)
      this.NextOffset = -this.Step * (float) (count - 1) / 2f;
    else
      this.NextOffset = Vector2.zero;
  }

  public void Add(string text, UnityAction callback)
  {
    this.Add(text);
    // The button just added is the last one, so its index is Count - 1.
    this.SetCallback(this.Buttons.Count - 1, callback);
  }

  public void Add(string text)
  {
    Button button = this.TemplateButton.Duplicate(this.transform as RectTransform, this.NextOffset);
    button.SetText(text);
    ((Object) button).name = text;
    button.gameObject.SetActive(true);
    this.Buttons.Add(button);
    this.NextOffset += this.Step;
  }

  public void SetCallback(int index, UnityAction callback)
  {
    if (index < 0 || index >= this.Buttons.Count)
    {
      Debug.LogError("Trying to set callback for button index {0}, but valid range is 0 to {1}", (object) index, (object) (this.Buttons.Count - 1));
    }
    else
    {
      Button button = this.Buttons[index];
      button.onClick.AddListener(callback);
      if (this.SelectionGroup)
        button.onClick.AddListener((UnityAction) (() => this.SetSelected(index)));
      // In a selection group, the default button is selected and its callback runs immediately,
      // but only while nothing is selected yet.
      if (!this.SelectionGroup || this.CurrentSelection >= 0 || index != this.DefaultButton)
        return;
      this.SetSelected(index);
      callback();
    }
  }

  private void SetSelected(int index)
  {
    if (this.CurrentSelection >= 0)
      this.Buttons[this.CurrentSelection].GetText().color = this.DeselectedTextColour;
    this.Buttons[index].GetText().color = this.SelectedTextColour;
    this.CurrentSelection = index;
  }
}
