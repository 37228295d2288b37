/*
 * Marks each player's start position on the spline and keeps its transform snapped there while
 * gizmos draw in the editor.
 */
using UnityEngine;

public class StartLine : SplineMarker
{
    public int PlayerIndex;

    public Vector3 GeometryOffset;

    /// <summary>
    /// Returns the start line for playerIndex, otherwise the first one found, or null when the
    /// object has none.
    /// </summary>
    public static StartLine GetStartLine(GameObject go, int playerIndex)
    {
        StartLine[] startLines = go.GetComponentsInChildren<StartLine>();
        foreach (StartLine startLine in startLines)
        {
            if (startLine.PlayerIndex == playerIndex)
                return startLine;
        }

        if (startLines.Length > 0)
            return startLines[0];

        return null;
    }

    private static Color Player1Color = new Color(0, 2, 0, 1);
    private static Color Player2Color = new Color(2, 2, 0, 1);

    private void OnDrawGizmos()
    {
        if (Spline != null)
        {
            ModSplineDistance();

            // Only players 0 and 1 are supported, so the stored index is clamped to them.
            PlayerIndex = Mathf.Clamp(PlayerIndex, 0, 1);
            Gizmos.color = PlayerIndex == 0 ? Player1Color : Player2Color;

            Gizmos.matrix = Matrix4x4.TRS(Position(), Orientation(), Vector3.one);
            Gizmos.DrawCube(Vector3.zero, new Vector3(2.0f, 0.25f, 0.25f));

            // Drawing gizmos also moves the object onto the spline point plus GeometryOffset,
            // which overwrites any manual placement.
            transform.position = Position() + GeometryOffset;
            transform.rotation = Orientation();
        }
    }
}
