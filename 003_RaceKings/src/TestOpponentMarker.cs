/*
 * Each frame, moves the serialized opponent marker to the mouse's screen position.
 */
using UnityEngine;

public class TestOpponentMarker : MonoBehaviour
{
    #pragma warning disable 0649
    [SerializeField] private UIOpponentMarker m_marker;
    #pragma warning restore 0649
    private void Update()
    {
        m_marker.SetScreenPosition(Input.mousePosition);
    }
}
