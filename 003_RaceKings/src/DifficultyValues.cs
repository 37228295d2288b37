/*
 * Stores the rating-ratio thresholds that LadderDifficulty compares against to pick a difficulty.
 */
using UnityEngine;

public class DifficultyValues : ScriptableObject 
{
	public float Medium = 1.025f;
	public float Hard = 1.0125f;
	public float Extreme = 1f;
	
}
