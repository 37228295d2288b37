/*
 * Draws a particle glow over a UI rect. MakeRectGlow starts a coroutine that waits for the end of
 * the frame, reads the target's on-screen pixels into a grid reduced 16 times on each axis, and
 * moves the sweeper under the target's Image behind a Mask, stretched to the target's height.
 * Update then moves the sweeper across the target along a curve in unscaled time. It emits
 * particles at random points inside the sweeper, tinted by the captured pixel beneath each point.
 * If the target moves more than a pixel on screen from where it was at setup, the glow destroys
 * itself.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ButtonGlow : MonoBehaviour
{
  [SerializeField] private ParticleSystem Particles = null;

  [SerializeField] private float SweepSpeed;

  [SerializeField] private GameObject Sweeper = null;

  [SerializeField] private AnimationCurve SweepPosition;

  [SerializeField] private AnimationCurve EmissionMultiplier;

  /// <summary>
  /// Mip level 4 of the screen capture, row-major, PixelWidth cells per row; it stays null until
  /// InitialiseGlow finishes, which keeps Update idle.
  /// </summary>
  private Color32[] Pixels;
  /// <summary>
  /// Progress along the SweepPosition curve's time axis; it starts at 0 and grows by SweepSpeed per
  /// unscaled second.
  /// </summary>
  private float SweepPos = 0;
  private float SweeperWidth = 0;
  /// <summary>
  /// Fractional particle count carried between frames; Update emits one particle per whole unit.
  /// </summary>
  private float EmitCount = 0;

  private RectTransform Target;
  /// <summary>
  /// Target's screen position recorded at setup, compared each frame to detect movement.
  /// </summary>
  private Vector3 ScreenPos;
  private int PixelWidth;
  private int PixelHeight;
  private Camera Camera;
  private Camera TargetCamera;
  private RectTransform SweeperXform;

  public void Stop()
  {
    // The sweeper is reparented under the target's Image, so destroying this object alone would
    // leave it behind.
    Destroy(gameObject);
    Destroy(Sweeper);
  }

  private void OnDestroy()
  {
    Destroy(Particles);
    Destroy(Sweeper);
  }

  private void Update()
  {
    if (Pixels == null)
      return;

    if (Target == null || !Target.gameObject.activeInHierarchy)
      return;

    // Compares only x and y; z, the depth, is zeroed. A squared distance above 1 means the target
    // moved more than one pixel since setup.
    Vector3 pos = Camera.WorldToScreenPoint(Target.position);
    Vector3 vec = ScreenPos - pos;
    vec.z = 0;

    if (vec.sqrMagnitude > 1f)
    {
      Stop();
      return;
    }

    if (SweeperXform == null)
      return;

    // The curve is sampled before SweepPos advances, so the first frame uses the curve's value at
    // 0.
    float sweeperPosition = SweepPosition.Evaluate(SweepPos);
    SweepPos += Time.unscaledDeltaTime * SweepSpeed;

    Rect targetRect = SweeperXform.parent.GetComponent<RectTransform>().rect;

    // Values 0 and 1 put the sweeper at the parent rect's left and right edges. The Lerp adds an
    // offset running from -SweeperWidth to +SweeperWidth. Example: width 200, xMin -100,
    // SweeperWidth 40. A value of 0 gives -140, 0.5 gives 0 and 1 gives 140.
    float xPos = (sweeperPosition * targetRect.width) + targetRect.xMin;
    xPos += Mathf.Lerp(-SweeperWidth,
                       SweeperWidth,
                       Mathf.Clamp01(sweeperPosition));
    SweeperXform.localPosition = new Vector3(xPos, 0, 0);

    float emission = EmissionMultiplier.Evaluate(Mathf.Clamp01(sweeperPosition));

    // Example: rate 30, emission 1, delta 0.05 s adds 1.5. One particle is emitted and 0.5 is
    // carried over.
    EmitCount += Time.unscaledDeltaTime * Particles.GetEmissionRate() * emission;

    while (EmitCount > 1)
    {
      EmitCount -= 1;

      // Outside the open range 0 to 1 the sweeper is off the target. One unit is dropped and the
      // rest is kept for later frames.
      if (sweeperPosition >= 1.0f || sweeperPosition <= 0.0f)
        break;

      Rect rect = SweeperXform.rect;

      // Random point inside the sweeper's own local rect.
      Vector3 localPos = new Vector3(
          Random.Range(rect.xMin, SweeperXform.rect.xMax),
          Random.Range(SweeperXform.rect.yMin, SweeperXform.rect.yMax),
          0);

      Matrix4x4 localToWorld = SweeperXform.localToWorldMatrix;
      Vector3 worldPoint = localToWorld.MultiplyPoint(localPos);
      // Goes through viewport coordinates so the particle, placed in this object's camera space,
      // lands on the same screen spot that the target's canvas camera shows.
      Vector3 viewport = TargetCamera.WorldToViewportPoint(worldPoint);
      Vector3 p = Camera.ViewportToWorldPoint(viewport);

      Matrix4x4 worldToLocal = Target.worldToLocalMatrix;
      Vector3 spotInTargetSpace = worldToLocal.MultiplyPoint(worldPoint);
      Rect buttonLocal = ((RectTransform)Target.transform).rect;

      // Points outside the target's rect are skipped, but the unit has already been used.
      if (!buttonLocal.Contains(spotInTargetSpace))
        continue;

      // Dividing by 16 matches the mip level 4 grid, where each cell covers 16×16 captured pixels.
      // For example, an offset of 50 gives cell 3.
      int x = Mathf.FloorToInt(spotInTargetSpace.x - targetRect.xMin) / 16;
      int y = Mathf.FloorToInt(spotInTargetSpace.y - targetRect.yMin) / 16;

      Color32 col = GetCol(x, y);

      Particles.transform.position = p;
      Particles.startColor = col;
      Particles.Emit(1);
    }
  }

  public void MakeRectGlow(RectTransform target)
  {
    StartCoroutine(InitialiseGlow(target));
  }

  private Color32 GetCol(int x, int y)
  {
    // Clamping keeps out-of-range cells on the grid's border, so any x and y give a valid index.
    return Pixels[Mathf.Clamp(x, 0, PixelWidth - 1) + (Mathf.Clamp(y, 0, PixelHeight - 1) * PixelWidth)];
  }

  private IEnumerator InitialiseGlow(RectTransform target)
  {
    Target = target;

    if (Target == null)
    {
      Debug.LogWarning(Topic.GUI, "Target is null in ButtonGlow.InitialiseGlow()");
      yield break;
    }
    // ReadPixels below reads the rendered screen, so capture has to wait until rendering for this
    // frame is done.
    yield return new WaitForEndOfFrame();

    if (Target == null)
    {
      Debug.LogWarning(Topic.GUI, "Target disappeared while we waited for the end of frame!");
      yield break;
    }

    Camera = GetComponentInParent<Camera>();
    if (Camera == null)
    {
      Debug.LogWarning(Topic.GUI, "Camera is null in ButtonGlow.InitialiseGlow()");
      yield break;
    }

    Canvas canvas = target.GetComponentInParent<Canvas>();

    if (canvas == null)
    {
      Debug.LogWarning(Topic.GUI, "Null canvas in ButtonGlow.InitialiseGlow()");
      yield break;
    }

    TargetCamera = canvas.worldCamera;
    if (TargetCamera == null)
    {
      Debug.LogError(Topic.GUI, "TargetCamera is null in ButtonGlow.InitialiseGlow()");
      yield break;
    }

    Vector3[] worldCorners = new Vector3[4];
    Target.GetWorldCorners(worldCorners);

    Vector3 bottomLeft = TargetCamera.WorldToScreenPoint(worldCorners[0]);
    Vector3 topRight = TargetCamera.WorldToScreenPoint(worldCorners[2]);

    // Min and Max handle either corner order, and the bounds are clamped to the screen.
    float xmin = Mathf.Max(Mathf.Min(bottomLeft.x, topRight.x), 0);
    float xmax = Mathf.Min(Mathf.Max(bottomLeft.x, topRight.x), Screen.width);

    float ymin = Mathf.Max(Mathf.Min(bottomLeft.y, topRight.y), 0);
    float ymax = Mathf.Min(Mathf.Max(bottomLeft.y, topRight.y), Screen.height);

    // Shrinks the area by one pixel on each side. For example, x from 100 to 300 becomes 101 to
    // 299, a width of 198.
    Rect screenArea = Rect.MinMaxRect(
      xmin: xmin + 1,
      ymin: ymin + 1,
      xmax: xmax - 1,
      ymax: ymax - 1);

    // Catches targets that are fully off screen or under about three pixels across.
    if (screenArea.width < 1 || screenArea.height < 1)
    {
      Debug.LogWarning(Topic.GUI,
        Target,
        "ButtonGlow.InitialiseGlow: skipping degenerate screen rect for {0}:\n{1}x{2}, xmin {3}, xmax {4}, ymin {5}, ymax {6}",
        Target.transform.Path().Quote(),
        screenArea.width,
        screenArea.height,
        xmin,
        xmax,
        ymin,
        ymax);

      yield break;
    }

    Texture2D ScreenCapture = new Texture2D(Mathf.RoundToInt(screenArea.width), Mathf.RoundToInt(screenArea.height));
    ScreenCapture.name = "ButtonGlow.ScreenCapture";

    ScreenCapture.ReadPixels(screenArea, 0, 0);
    ScreenCapture.Apply();

    Pixels = ScreenCapture.GetPixels32(4);

    // Same size as mip level 4, floored at 1, so GetCol always has at least one cell.
    PixelWidth = Mathf.Max(1, ScreenCapture.width >> 4);
    PixelHeight = Mathf.Max(1, ScreenCapture.height >> 4);

    SweepPos = 0;

    SweeperWidth = ((RectTransform)Sweeper.transform).rect.width;

    Particles.Play();

    // Reference position for the movement check in Update.
    ScreenPos = Camera.WorldToScreenPoint(target.position);

    if (Sweeper == null)
      yield break;

    // Without an Image the sweeper is removed. SweeperXform stays null, and Update then only runs
    // the movement check.
    var image = target.GetComponent<Image>() ?? target.GetComponentInChildren<Image>();
    if (image == null)
    {
      Destroy(Sweeper);
      Sweeper = null;
      yield break;
    }

    SweeperXform = Sweeper.transform.GetComponent<RectTransform>();

    // The Mask clips the sweeper to the Image's shape.
    image.gameObject.GetOrAddComponent<Mask>();

    SweeperXform.SetParent(image.transform, false);

    // The sweeper was added as the last child; index count-2 moves it just before the previous
    // last child, so that child draws over it.
    if (SweeperXform.parent.childCount > 1)
      SweeperXform.SetSiblingIndex(SweeperXform.parent.childCount - 2);

    Vector3[] sweepCorners = new Vector3[4];
    SweeperXform.GetWorldCorners(sweepCorners);

    // The smaller of the two corner-to-corner height differences is taken as the sweeper's height.
    float height = Mathf.Min(
      Mathf.Abs(sweepCorners[0].y - sweepCorners[2].y),
      Mathf.Abs(sweepCorners[1].y - sweepCorners[3].y));

    float parentHeight = Mathf.Abs(topRight.y - bottomLeft.y);

    // Example: a target height of 80 and a sweeper height of 40 give a scale of 2. The sweeper's
    // height doubles, and the emission rate doubles with it to keep the same particle density.
    float scale = parentHeight / height;

    SweeperXform.sizeDelta = new Vector2(SweeperXform.sizeDelta.x, SweeperXform.sizeDelta.y * scale);

    Particles.SetEmissionRate(Particles.GetEmissionRate() * scale);
  }
}
