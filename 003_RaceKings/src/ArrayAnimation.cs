using System.Collections;
using UnityEngine;

// Plays one animator trigger across a row of animators, each starting a step after the one before.
public class ArrayAnimation : MonoBehaviour
{
	[SerializeField]
	private Animator[] Animators = new Animator[0];
	[SerializeField]
	private string TriggerName = "Play";
	[SerializeField]
	private float StepDelay = 0.1f;
	[SerializeField]
	private float AnimationLength = 0.5f;

	public float TotalAnimationLength
	{
		get { return (Animators.Length > 0) ? StepDelay * (Animators.Length - 1) + AnimationLength : 0f; }
	}

	public void Trigger()
	{
		StartCoroutine(TriggerInTurn());
	}

	private IEnumerator TriggerInTurn()
	{
		for (int i = 0; i < Animators.Length; i++)
		{
			if (Animators[i] != null)
			{
				Animators[i].SetTrigger(TriggerName);
			}
			if (i < Animators.Length - 1)
			{
				yield return new WaitForSeconds(StepDelay);
			}
		}
	}
}
