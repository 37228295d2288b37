using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Base of every screen on ScreenManager's stack: what the stack needs to know about the screen (opaque, navbar,
// sort order, cameras), its in/out transitions, and the life cycle the screens override.
public abstract partial class UIScreen : MonoBehaviour
{
	public enum eTransitionType
	{
		None,
		Fade,
		Custom,
	}

	public enum eTransitionState
	{
		TransitioningIn,
		TransitionInComplete,
		TransitioningOut,
		TransitionOutComplete,
	}

	[Header("UIScreen")]
	[Tooltip("Hides the screens below it")]
	public bool IsOpaque = true;
	public bool HasNavbar = true;
	public bool NavbarHasBackButton = true;
	public bool HasNewsTicker = false;
	public bool DisablesEnvironmentCamera = false;
	public bool BlursEnvironmentCamera = false;
	public bool DoNotAdjustSortOrder = false;
	public eTransitionType TransitionType = eTransitionType.Fade;
	public float TransitionDuration = 0.2f;

	public eTransitionState TransitionState { get; protected set; }
	public bool DestroyAfterTransition { get; set; }
	public int LastKnownPositionInStack { get; set; }
	public List<Canvas> Canvases { get; private set; }
	public Animator animator { get; private set; }
	public bool IsDestroyed { get; private set; }

	public bool Transitioning
	{
		get { return TransitionState == eTransitionState.TransitioningIn || TransitionState == eTransitionState.TransitioningOut; }
	}

	private int CoroutineLoopGeneration;

	protected UIScreen()
	{
		LastKnownPositionInStack = -1;
		TransitionState = eTransitionState.TransitionInComplete;
	}

	protected virtual void Awake()
	{
		Canvases = GetComponentsInChildren<Canvas>(true).ToList();
		animator = GetComponent<Animator>();
	}

	protected virtual void Start()
	{
	}

	protected virtual void OnDestroy()
	{
		StopCoroutineLoops();
		IsDestroyed = true;
	}

	public virtual void Focused(bool nowFocused)
	{
	}

	public virtual void SetActive(bool active)
	{
		gameObject.SetActive(active);
	}

	public IEnumerator TransitionIn()
	{
		TransitionState = eTransitionState.TransitioningIn;
		switch (TransitionType)
		{
		case eTransitionType.Fade:
			yield return Fade(0f, 1f);
			break;
		case eTransitionType.Custom:
			if (animator != null)
			{
				animator.SetTrigger("SM_TransitionIn");
			}
			yield return new WaitForSeconds(TransitionDuration);
			break;
		}
		if (TransitionState == eTransitionState.TransitioningIn)
		{
			TransitionState = eTransitionState.TransitionInComplete;
		}
	}

	public IEnumerator TransitionOut(bool instant, bool destroyAfterTransition)
	{
		TransitionState = eTransitionState.TransitioningOut;
		DestroyAfterTransition = destroyAfterTransition;
		if (!instant)
		{
			switch (TransitionType)
			{
			case eTransitionType.Fade:
				yield return Fade(1f, 0f);
				break;
			case eTransitionType.Custom:
				if (animator != null)
				{
					animator.SetTrigger("SM_TransitionOut");
				}
				yield return new WaitForSeconds(TransitionDuration);
				break;
			}
		}
		TransitionState = eTransitionState.TransitionOutComplete;
	}

	private IEnumerator Fade(float from, float to)
	{
		CanvasGroup group = this.GetOrAddComponent<CanvasGroup>();
		group.alpha = from;
		for (float time = 0f; time < TransitionDuration; time += Time.deltaTime)
		{
			group.alpha = Mathf.Lerp(from, to, time / TransitionDuration);
			yield return null;
		}
		group.alpha = to;
	}

	// fades a part of the screen out and switches it off
	protected void FadeDownElement(GameObject element, float duration)
	{
		if (element == null || !element.activeSelf)
		{
			return;
		}
		CanvasGroup group = element.GetComponent<CanvasGroup>();
		if (group == null)
		{
			group = element.AddComponent<CanvasGroup>();
		}
		float startAlpha = group.alpha;
		NewCoroutineLoop(duration, delegate(float t)
		{
			group.alpha = Mathf.Lerp(startAlpha, 0f, t);
			if (t >= 1f)
			{
				element.SetActive(false);
				group.alpha = startAlpha;
			}
		}).Start();
	}

	public float GetNormalizedAnimationTime()
	{
		return (animator != null) ? animator.GetCurrentAnimatorStateInfo(0).normalizedTime : 0f;
	}

	public IEnumerator WaitWhileAnimationIsPlaying(int layer)
	{
		while (animator != null && animator.GetCurrentAnimatorStateInfo(layer).normalizedTime < 1f)
		{
			yield return null;
		}
	}

	// a loop that stops calling back once the screen stops its loops (when it's removed)
	public CoroutineLoop NewCoroutineLoop(float duration, CoroutineLoop.CoroutineLoopDelegate loop)
	{
		int generation = CoroutineLoopGeneration;
		return new CoroutineLoop(duration, delegate(float t)
		{
			if (generation == CoroutineLoopGeneration)
			{
				loop(t);
			}
		});
	}

	public void StopCoroutineLoops()
	{
		CoroutineLoopGeneration++;
	}
}
