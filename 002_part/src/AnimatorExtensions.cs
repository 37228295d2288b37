/*
 * Animator helpers: jump a layer to the end of its current state, or cut instantly, by a
 * zero-length crossfade, to its pending next state.
 */
using UnityEngine;

public static class AnimatorExtensions
{
    public static void AdvanceToEndOfCurrentState(this Animator animator, int layer)
    {
        var state = animator.GetCurrentAnimatorStateInfo(layer);
        animator.Play(state.fullPathHash, layer, 1);
    }

    public static void ForceNextState(this Animator animator, int layer)
    {
        var state = animator.GetNextAnimatorStateInfo(layer);
        animator.CrossFadeInFixedTime(state.fullPathHash, 0);
    }
}
