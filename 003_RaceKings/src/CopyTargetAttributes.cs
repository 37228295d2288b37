/*
 * Each LateUpdate, copies the selected local transform values and Image or Text colours from
 * Target onto this object. The [ExecuteInEditMode] attribute also runs this in the editor.
 * LateUpdate runs after every Update, so the copy picks up changes the target made that frame. The
 * Image and Text components are looked up once in Start, so those flags need the components to
 * exist on both objects by then.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class CopyTargetAttributes : MonoBehaviour
{
  [SerializeField] private GameObject Target;
  [SerializeField] private bool Position;
  [SerializeField] private bool Rotation;
  [SerializeField] private bool Scale;
  [SerializeField] private bool ImageColor;
  [SerializeField] private bool TextColor;

  private Image OwnImage;
  private Image TargetImage;
  private Text OwnText;
  private Text TargetText;

  private void Start()
  {
    OwnImage = GetComponent<Image>();
    TargetImage = Target.GetComponent<Image>();

    OwnText = GetComponent<Text>();
    TargetText = Target.GetComponent<Text>();
  }

  private void LateUpdate()
  {
    PhaseTimer.LateUpdateStart("CopyTargetAttributes");

    if (Position)
    {
      transform.localPosition = Target.transform.localPosition;
    }

    if (Rotation)
    {
      transform.localRotation = Target.transform.localRotation;
    }

    if (Scale)
    {
      transform.localScale = Target.transform.localScale;
    }

    if (ImageColor)
    {
      OwnImage.color = TargetImage.color;
    }

    if (TextColor)
    {
      OwnText.color = TargetText.color;
    }

    PhaseTimer.LateUpdateStop("CopyTargetAttributes");
  }
}
