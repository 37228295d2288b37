/*
 * Holds a header and a value text for one prize entry on the rank screen; other prize types extend
 * it.
 */
using UnityEngine;
using UnityEngine.UI;

public class RankScreen_BasePrize : MonoBehaviour
{
    public Text Header;
    public Text PrizeValue;
}
