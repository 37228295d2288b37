/*
 * Shows one augmented HUD element on a car, as either a banner or a side panel.
 * AugmentedHudController calls Initialise and then Show. Show restarts a coroutine that fills the
 * chosen panel, fires its Animator trigger and counts the visible time down into the Animator.
 * Every frame, Update mirrors the side panel and yaws both panels from the car's drift angle, then
 * places the object at the requested offset.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Animator))]
public class AugmentedHud : MonoBehaviour
{
  public enum eType
  {
    Banner,
    Side,
    FTUE
  }

  public enum eSide
  {
    None,
    Left,
    Right
  }

  [HideInInspector]
  public string Key;
  [SerializeField]
  protected Transform SidePanel;
  [SerializeField]
  protected Transform Banner;
  [SerializeField]
  private Text SidePanelLine1;
  [SerializeField]
  private Text SidePanelLine2;
  [SerializeField]
  private Image SidePanelImage;
  [SerializeField]
  private Text BannerLine1;
  [SerializeField]
  private Text BannerLine2;
  [SerializeField]
  private Image BannerImage;
  /// <summary>
  /// Set by Initialise and read every frame in Update through its ParentCarController, so
  /// Initialise must run before the first Update.
  /// </summary>
  private AugmentedHudController Controller;
  private Coroutine CurrentShowCoroutine;
  private AugmentedHud.eSide ForcedSide;
  private bool Flipped;
  private Vector3 Offset;
  private Animator Animator;

  private void Awake()
  {
    this.Animator = this.GetComponent<Animator>();
  }

  public void Initialise(AugmentedHudController controller, string key)
  {
    this.Controller = controller;
    this.Key = key;
  }

  private void Update()
  {
    this.UpdateOrientation();
    this.UpdatePosition();
  }

  private void UpdateOrientation()
  {
    // A forced side flips the panel whenever it disagrees with the current state. With no forced
    // side, it flips when drift reaches 10 degrees while unflipped, or drops below 0 while
    // flipped; the gap between 0 and 10 stops it toggling on small angles.
    if (this.ForcedSide == AugmentedHud.eSide.Left && this.Flipped || this.ForcedSide == AugmentedHud.eSide.Right && !this.Flipped || this.ForcedSide == AugmentedHud.eSide.None && ((double) this.Controller.ParentCarController.VisualDriftAngle >= 10.0 && !this.Flipped || (double) this.Controller.ParentCarController.VisualDriftAngle < 0.0 && this.Flipped))
    {
      Vector3 localScale = this.SidePanel.localScale;
      localScale.x *= -1f;
      this.SidePanel.localScale = localScale;
      // Text children get their x scale negated again so they still read normally inside the
      // mirrored panel.
      foreach (Text componentsInChild in this.SidePanel.GetComponentsInChildren<Text>(true))
      {
        Vector3 vector3 = componentsInChild.transform.localScale;
        vector3.x *= -1f;
        componentsInChild.transform.localScale = vector3;
        componentsInChild.FlipAlignment();
      }
      this.Flipped = !this.Flipped;
    }
    // Yaw follows the drift angle: at 30 degrees the side panel turns -10 and the banner -27.
    float z1 = -(this.Controller.ParentCarController.VisualDriftAngle / 3f);
    this.SidePanel.localRotation = Quaternion.Euler(0.0f, z1, 0.0f);
    float z2 = -(this.Controller.ParentCarController.VisualDriftAngle * 0.9f);
    this.Banner.localRotation = Quaternion.Euler(0.0f, z2, 0.0f);
  }

  private void UpdatePosition()
  {
    // An offset of (1.5, 0.5, 0) becomes (-1.5, 0.5, 0) while flipped.
    float num = this.Offset.x;
    if (this.Flipped)
      num *= -1f;
    this.transform.localPosition = new Vector3(num, this.Offset.y, this.Offset.z);
  }

  public virtual void Show(AugmentedHud.eType hudType, BaseAugmentedHudData data)
  {
    // Only one showing runs at a time; a new call stops the old countdown before it can reset
    // ForcedSide.
    if (this.CurrentShowCoroutine != null)
      this.StopCoroutine(this.CurrentShowCoroutine);
    this.CurrentShowCoroutine = this.StartCoroutine(this.ShowCoroutine(hudType, data));
  }

  private System.Collections.IEnumerator ShowCoroutine(AugmentedHud.eType hudType, BaseAugmentedHudData data)
  {
    this.ForcedSide = data.ForceSide;
    this.Offset = data.DistanceOffset;
    this.Animator.SetFloat("VisibleTime", data.VisibleTime);
    if (hudType == AugmentedHud.eType.Banner)
    {
      this.BannerLine1.text = data.Line1;
      this.BannerLine2.text = data.Line2;
      if ((Object) this.BannerImage != (Object) null && (Object) data.Sprite != (Object) null)
        this.BannerImage.sprite = data.Sprite;
      this.Animator.SetTrigger("ShowTop");
    }
    else if (hudType == AugmentedHud.eType.Side)
    {
      this.SidePanelLine1.text = data.Line1;
      this.SidePanelLine2.text = data.Line2;
      if ((Object) this.SidePanelImage != (Object) null && (Object) data.Sprite != (Object) null)
        this.SidePanelImage.sprite = data.Sprite;
      this.Animator.SetTrigger("ShowSide");
    }
    // This counts down the caller's data.VisibleTime in place, so the passed object ends at zero
    // or below. For FTUE no panel is filled and no trigger fires, but the countdown still runs.
    while ((double) data.VisibleTime > 0.0)
    {
      data.VisibleTime -= Time.deltaTime;
      this.Animator.SetFloat("VisibleTime", data.VisibleTime);
      yield return (object) 0;
    }
    this.ForcedSide = AugmentedHud.eSide.None;
    this.CurrentShowCoroutine = (Coroutine) null;
  }
}
