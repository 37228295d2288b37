/*
 * Plays short banner animations for race feedback events, with one Animator per eMessage value,
 * indexed by the enum's number. PlayMessage activates a banner and starts a coroutine that waits
 * out the animation's length and then deactivates it. With moveUp, older banners still playing
 * slide upward while the newest stays put. Enabling hides everything and shifts the root by an
 * offset until the first race is played; disabling stops the coroutines and hides every banner.
 */
using UnityEngine;

public class BannerMessages : MonoBehaviour
{
  private Animator LastBannerAnimator;
  [SerializeField]
  private Vector2 OnboardingYOffset;
  [SerializeField]
  private RectTransform MessageRoot;
  /// <summary>
  /// Sized to match eMessage.COUNT; each slot must hold the animator for the message with that
  /// index.
  /// </summary>
  public Animator[] MessageAnimators = new Animator[11];
  [SerializeField]
  private float MoveUpSpeed = 100f;

  public BannerMessages.eMessage LastBannerMessage { get; private set; }

  private void Awake()
  {
    foreach (Animator messageAnimator in this.MessageAnimators)
      messageAnimator.gameObject.SetActive(false);
  }

  private void OnEnable()
  {
    if ((Object) this.MessageRoot == (Object) null)
      return;
    this.TurnOffAllMessages();
    bool flag = !ProfileManager.PlayerProfile.IsOnboardingFlagSet(eOnboardingFlag.PlayedFirstRace);
    this.MessageRoot.anchoredPosition = flag ? this.OnboardingYOffset : Vector2.zero;
  }

  private void OnDisable()
  {
    this.StopAllCoroutines();
    this.TurnOffAllMessages();
  }

  public void PlayMessage(BannerMessages.eMessage message, bool moveUp)
  {
    // Coroutines cannot be started on an inactive GameObject, so requests made while hidden are
    // dropped.
    if (!this.gameObject.activeInHierarchy)
      return;
    Animator messageAnimator = this.MessageAnimators[(int) message];
    messageAnimator.gameObject.SetActive(true);
    this.LastBannerMessage = message;
    this.LastBannerAnimator = messageAnimator;
    if (moveUp)
      messageAnimator.transform.parent.localPosition = Vector3.zero;
    this.StartCoroutine(this.WaitForAnimToFinishThenDisable(messageAnimator, moveUp));
  }

  private System.Collections.IEnumerator WaitForAnimToFinishThenDisable(Animator animator, bool moveUp)
  {
    // Waits one frame before reading the state info, so the length is read after the banner has
    // been active for a frame.
    yield return (object) null;
    AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
    float t = 0.0f;
    while ((double) t < (double) info.length)
    {
      yield return (object) null;
      t += Time.deltaTime;
      // Only banners superseded by a newer one drift up, at MoveUpSpeed units per second; 100 at
      // 60 fps is about 1.7 units per frame.
      if (moveUp && (Object) animator != (Object) this.LastBannerAnimator)
      {
        Transform parent = animator.transform.parent;
        parent.localPosition = parent.localPosition + new Vector3(0.0f, this.MoveUpSpeed * Time.deltaTime, 0.0f);
      }
    }
    animator.gameObject.SetActive(false);
  }

  private void TurnOffAllMessages()
  {
    if (this.MessageAnimators == null)
      return;
    foreach (Animator messageAnimator in this.MessageAnimators)
    {
      if ((Object) messageAnimator != (Object) null && (Object) messageAnimator.gameObject != (Object) null)
        messageAnimator.gameObject.SetActive(false);
    }
  }

  public enum eMessage
  {
    HANDBRAKE_EARLY,
    HANDBRAKE_PERFECT,
    HANDBRAKE_LATE,
    HANDBRAKE_MISSED,
    PERFECT_START,
    OK_START,
    POOR_START,
    PERFECT_CORNER,
    PERFECT_EXIT,
    OK_EXIT,
    POOR_EXIT,
    COUNT,
  }
}
