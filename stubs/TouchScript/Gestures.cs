// Stand-in for the TouchScript gesture library (TouchScript, TouchScript.Gestures, .Layers, .Hit):
// a small replacement with no input of its own. The host feeds each gesture (Tap; Begin, Move, End)
// and the gesture raises the events the game listens to. 003's TouchScript/Utils is the project's own.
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
        public enum LayerHitResult { Error = 0, Hit = 1, Miss = 2 }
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
        public enum GestureState { Possible, Began, Changed, Ended, Cancelled, Failed, Recognized = Ended }
        static readonly Vector2 None = new Vector2(float.NaN, float.NaN);
        public GestureState State { get; protected set; }
        /// <summary>Where the last touch fed to the gesture was; NaN before any.</summary>
        public Vector2 ScreenPosition { get; protected set; } = None;
        public Vector2 PreviousScreenPosition { get; protected set; } = None;
        protected bool Listening { get { return isActiveAndEnabled; } }
        protected void MoveTo(Vector2 screenPosition)
        {
            PreviousScreenPosition = float.IsNaN(ScreenPosition.x) ? screenPosition : ScreenPosition;
            ScreenPosition = screenPosition;
        }
        protected void Raise(EventHandler<EventArgs> handler) { if (handler != null) handler(this, EventArgs.Empty); }
    }

    public class TapGesture : Gesture
    {
        public event EventHandler<EventArgs> Tapped;
        /// <summary>Host input: a tap at <paramref name="screenPosition"/>.</summary>
        public void Tap(Vector2 screenPosition)
        {
            if (!Listening) return;
            MoveTo(screenPosition);
            PreviousScreenPosition = screenPosition;
            State = GestureState.Recognized;
            Raise(Tapped);
            State = GestureState.Possible;
        }
    }

    /// <summary>A drag (and pinch) gesture: Begin, Move any number of times, End.</summary>
    public class TransformGesture : Gesture
    {
        public event EventHandler<EventArgs> TransformStarted, Transformed, TransformCompleted;
        public float DeltaScale { get; private set; } = 1f;

        /// <summary>Host input: a touch goes down at <paramref name="screenPosition"/>.</summary>
        public void Begin(Vector2 screenPosition)
        {
            if (!Listening) return;
            ScreenPosition = PreviousScreenPosition = screenPosition;
            DeltaScale = 1f;
            State = GestureState.Began;
            Raise(TransformStarted);
        }
        /// <summary>Host input: the touch moves to <paramref name="screenPosition"/>, pinching by <paramref name="deltaScale"/>.</summary>
        public void Move(Vector2 screenPosition, float deltaScale = 1f)
        {
            if (!Listening || (State != GestureState.Began && State != GestureState.Changed)) return;
            MoveTo(screenPosition);
            DeltaScale = deltaScale;
            State = GestureState.Changed;
            Raise(Transformed);
        }
        /// <summary>Host input: the touch is lifted.</summary>
        public void End()
        {
            if (State != GestureState.Began && State != GestureState.Changed) return;
            DeltaScale = 1f;
            State = GestureState.Ended;
            Raise(TransformCompleted);
            State = GestureState.Possible;
        }
    }

    /// <summary>A transform gesture read in screen space (the camera's two-finger pan and zoom).</summary>
    public class ScreenTransformGesture : TransformGesture { }
}
