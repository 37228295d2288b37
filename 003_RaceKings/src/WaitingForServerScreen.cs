/*
 * Screen type derived from UIScreen that adds no members of its own.
 */
using UnityEngine;
using GameSparks.Core;

public class WaitingForServerScreen : UIScreen
{
}
