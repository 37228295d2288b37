/*
 * Loading overlay that each frame rotates a wheel about the negative z axis by WheelSpinSpeed
 * degrees per second. Callers can wait for the length of its first animation clip, then fade its
 * text out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class SynchronisingScreen : UIScreen
{
    [Header("SynchronisingScreen")]
    public Image LoadingWheel;
    public Fader TextFader;
    public float WheelSpinSpeed = 1f;

    protected override void Start()
    {
        base.Start();
    }

    protected override void Update()
    {
        base.Update();

        LoadingWheel.rectTransform.Rotate(Vector3.back * WheelSpinSpeed * Time.deltaTime);
    }

    public IEnumerator<YieldInstruction> WaitForAnimationToFinish()
    {
        if (animator == null)
        {
            Debug.LogWarning("SynchronisingScreen has no animator when it should");
            yield break;
        }

        // Waits for the length of the first clip in the animator's controller. Without an
        // animator, it warns and ends at once.
        yield return new WaitForSeconds(GetAnimationLength());        
    }

    public float GetAnimationLength()
    {
        return animator.runtimeAnimatorController.animationClips[0].length;
    }

    public void FadeOutText()
    {
        // Stops the animator before starting a zero-length fade of the text to alpha 0.
        animator.enabled = false;
        TextFader.StartFade(0f, 0f);
    }
}
