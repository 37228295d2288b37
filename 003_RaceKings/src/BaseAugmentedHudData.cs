/*
 * Carries one show request: two text lines, optional sprite, forced side, offset and visible
 * seconds (default 2).
 */
using UnityEngine;

public class BaseAugmentedHudData
{
  public string Line1;
  public string Line2;
  public Sprite Sprite;
  public AugmentedHud.eSide ForceSide;
  public Vector3 DistanceOffset;
  public float VisibleTime = 2f;
}
