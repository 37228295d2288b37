/*
 * Drives a drift meter dial made of a ring and a needle. The ring's shader shows the perfect-angle
 * band, a score fill and a glow, and the needle rotates with the drift angle. Start gives the ring
 * and needle their own material copies, so shader values set here affect only this meter.
 * SetMeterProperties picks glow colours by where the drift angle falls against the perfect band
 * and pushes all shader values. SetNeedlePosition maps the angle to a needle rotation, and Show
 * fades a CanvasGroup in or out.
 */
using UnityEngine;
using UnityEngine.UI;

public class BoostDriftMeter : MonoBehaviour
{
  public Image Needle;
  public Image Ring;
  [SerializeField]
  private float DialAngleCentre = 70f;
  [SerializeField]
  private float DialAngleScale = 1f;
  [SerializeField]
  private float DialAngleClamp = 20f;
  [SerializeField]
  private float DialAngleClampFade = 5f;
  [SerializeField]
  private float DialDividerSize = 2f;
  [SerializeField]
  private float DialNeedleEaseInAngle = 50f;
  [SerializeField]
  private float DialNeedleEaseInPower = 5f;
  [SerializeField]
  private float m_fadeInTime;
  [SerializeField]
  private float m_fadeOutTime;
  [SerializeField]
  private float m_stepSize;
  [SerializeField]
  private float m_stepOffset;
  [SerializeField]
  private Color DialGlowBelowPerfectColor;
  [SerializeField]
  private Color DialGlowPerfectColor;
  [SerializeField]
  private Color DialGlowAbovePerfectColor;
  [SerializeField]
  private Color NeedleGlowBelowPerfectColor;
  [SerializeField]
  private Color NeedleGlowPerfectColor;
  [SerializeField]
  private Color NeedleGlowAbovePerfectColor;
  public Vector3 CarOffset = new Vector3(0.0f, 0.25f, 2f);
  public Vector2 ScreenOffset = (Vector2) new Vector3(200f, 0.0f);
  public float PositionDamping = 10f;
  private Material RingMaterial;
  private Material NeedleMaterial;
  private Color DialGlowColor;
  private Color NeedleGlowColor;
  private CanvasGroup m_canvasGroup;
  private float CornerScoreFillAngle;

  public bool IsVisible { get; private set; }

  private void Awake()
  {
    // Starts visible, so a first Show(true) returns at once without touching the CanvasGroup.
    this.IsVisible = true;
  }

  private void Start()
  {
    this.IsVisible = true;
    this.RingMaterial = new Material(this.Ring.material);
    this.Ring.material = this.RingMaterial;
    this.NeedleMaterial = new Material(this.Needle.material);
    this.Needle.material = this.NeedleMaterial;
  }

  public void Show(bool visible, bool instant = false)
  {
    if (visible == this.IsVisible)
      return;
    this.IsVisible = visible;
    float endValue = !visible ? 0.0f : 1f;
    this.m_canvasGroup = this.GetComponent<CanvasGroup>();
    if (instant)
    {
      this.m_canvasGroup.alpha = endValue;
    }
    else
    {
      float duration = !visible ? this.m_fadeOutTime : this.m_fadeInTime;
      this.m_canvasGroup.CrossFadeAlpha(endValue, duration, false, false);
    }
  }

  private float GetUnclampedDialAngle(float angle)
  {
    // Larger angles turn the dial the other way: with centre 70 and scale 1, an angle of 30 gives
    // 40.
    return (this.DialAngleCentre - angle) * this.DialAngleScale;
  }

  private float LerpAndStep(float value)
  {
    float unclampedDialAngle = this.GetUnclampedDialAngle(value);
    // Snaps to a grid of m_stepSize starting at m_stepOffset. With step 5 and offset 0, 42.4
    // divides to 8.48, rounds to 8 and returns 40.
    int num = Mathf.RoundToInt((unclampedDialAngle - this.m_stepOffset) / this.m_stepSize);
    return (float) num * this.m_stepSize + this.m_stepOffset;
  }

  public void SetMeterProperties(bool inDriftZone, float driftAngle, float perfectAngleStart, float perfectAngleEnd, float cornerScore, float glowAlpha)
  {
    if (inDriftZone)
    {
      // An angle equal to either band edge counts as perfect. Only the below and above colours are
      // scaled by glowAlpha.
      if ((double) driftAngle < (double) perfectAngleStart)
      {
        this.DialGlowColor = this.DialGlowBelowPerfectColor * glowAlpha;
        this.NeedleGlowColor = this.NeedleGlowBelowPerfectColor * glowAlpha;
      }
      else if ((double) driftAngle <= (double) perfectAngleEnd)
      {
        this.DialGlowColor = this.DialGlowPerfectColor;
        this.NeedleGlowColor = this.NeedleGlowPerfectColor;
      }
      else
      {
        this.DialGlowColor = this.DialGlowAbovePerfectColor * glowAlpha;
        this.NeedleGlowColor = this.NeedleGlowAbovePerfectColor * glowAlpha;
      }
      // With clamp 20, a score of 0 gives 160, 5 gives 0 and 10 gives -160, sweeping the 320
      // degrees left outside the clamp. Outside the drift zone, the previous colours and fill are
      // sent again.
      this.CornerScoreFillAngle = 180f - this.DialAngleClamp - cornerScore / 10f * (360f - this.DialAngleClamp * 2f);
    }
    this.RingMaterial.SetFloat("_PerfectAngleStart", this.LerpAndStep(perfectAngleStart));
    this.RingMaterial.SetFloat("_PerfectAngleEnd", this.LerpAndStep(perfectAngleEnd));
    this.RingMaterial.SetFloat("_FillAngle", this.CornerScoreFillAngle);
    this.RingMaterial.SetFloat("_ClampAngle", this.DialAngleClamp);
    this.RingMaterial.SetFloat("_ClampFade", this.DialAngleClampFade);
    this.RingMaterial.SetFloat("_DividerSize", this.DialDividerSize);
    this.RingMaterial.SetColor("_GlowColor", this.DialGlowColor);
    this.NeedleMaterial.SetColor("_GlowColor", this.NeedleGlowColor);
  }

  public void ResetMeterProperties()
  {
    this.DialGlowColor = this.DialGlowPerfectColor;
    this.CornerScoreFillAngle = 180f;
  }

  public void SetNeedleVisibility(bool visible)
  {
    this.Needle.gameObject.SetActive(visible);
  }

  public void SetNeedlePosition(float absDriftAngle)
  {
    // The angle is floored at -180 plus clamp. Above the upper limit minus the ease-in angle, the
    // needle eases toward 180 minus clamp and reaches it when the drift angle is 0.
    float z = this.GetUnclampedDialAngle(absDriftAngle);
    z = Mathf.Max(z, -180f + this.DialAngleClamp);
    float num2 = 180f - this.DialAngleClamp;
    float num3 = num2 - this.DialNeedleEaseInAngle;
    float num4 = z - num3;
    if ((double) num4 > 0.0)
    {
      float f = this.DialAngleCentre * this.DialAngleScale - num3;
      float num5 = num4 / f;
      // Example with centre 70, scale 3, clamp 20, ease-in 50 and power 5: num3 is 110 and f is
      // 100. An angle of 10 gives z 180 and fraction 0.7, so z becomes 110 + 50 * (1 - 0.3^5) ≈
      // 159.9.
      z = (1f - Mathf.Pow(1f - num5, this.DialNeedleEaseInPower)) * this.DialNeedleEaseInAngle + num3;
    }
    this.Needle.transform.eulerAngles = new Vector3(0.0f, 0.0f, z);
  }
}
