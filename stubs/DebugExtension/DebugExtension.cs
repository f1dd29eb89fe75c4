// Stand-in for the DebugExtension drawing helpers (debug shapes drawn in the editor's scene view).
// There is no scene view: like Debug.DrawLine, the shapes are drawn nowhere.
using UnityEngine;

public static class DebugExtension
{
    public static void DebugCircle(Vector3 position, Vector3 up, Color color, float radius = 1f) { }
    public static void DebugBounds(Bounds bounds, Color color) { }
    public static void DebugCross(Vector3 position, float size, Color color, float duration = 0f) { }
}
