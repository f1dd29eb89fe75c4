// Stand-in for the TouchScript gesture library (TouchScript, TouchScript.Gestures, .Layers, .Hit):
// a plain stand-in with no input: no touch reaches the gestures, so their events are never raised.
// src/TouchScript/Utils is the project's own.
using System;
using UnityEngine;
using TouchScript.Hit;
using TouchScript.Layers;

namespace TouchScript
{
    public class TouchPoint
    {
        public Vector2 Position { get; set; }
        public Transform Target { get; set; }
        public TouchLayer Layer { get; set; }
    }
}

namespace TouchScript.Hit
{
    public struct TouchHit
    {
        public TouchHit(Transform transform) { Transform = transform; }
        public Transform Transform { get; }
    }
}

namespace TouchScript.Layers
{
    /// <summary>Hits the Transform it is on when the point is within its 2D collider (or anywhere without one).</summary>
    public class TouchLayer : MonoBehaviour
    {
        public enum LayerHitResult { Hit = 1, Miss = 2 }
        public virtual LayerHitResult Hit(Vector2 position, out TouchHit hit)
        {
            Collider2D c = GetComponent<Collider2D>();
            bool inside = c == null || c.bounds.Contains(Camera.main != null ? (Vector2)Camera.main.ScreenToWorldPoint(position) : position);
            hit = inside ? new TouchHit(transform) : default(TouchHit);
            return inside ? LayerHitResult.Hit : LayerHitResult.Miss;
        }
    }
}

namespace TouchScript.Gestures
{
    public abstract class Gesture : MonoBehaviour
    {
        /// <summary>Where the last touch was; NaN, as no touch reaches the gesture here.</summary>
        public Vector2 ScreenPosition { get; } = new Vector2(float.NaN, float.NaN);
        public Vector2 PreviousScreenPosition { get; } = new Vector2(float.NaN, float.NaN);
    }

    public class TapGesture : Gesture
    {
        public event EventHandler<EventArgs> Tapped;
    }

    /// <summary>A drag (and pinch) gesture.</summary>
    public class TransformGesture : Gesture
    {
        public event EventHandler<EventArgs> TransformStarted, Transformed, TransformCompleted;
        public float DeltaScale { get; } = 1f;
    }

    /// <summary>A transform gesture read in screen space (the camera's two-finger pan and zoom).</summary>
    public class ScreenTransformGesture : TransformGesture { }
}
