// Stand-in for the Unity engine (UnityEngine): MonoBehaviour messages, coroutines and Invoke, and
// EngineLoop, the entry point the host calls once a frame (Tick) and when the app loses or regains the
// focus or is paused or resumed (Focus, Pause), in place of the Unity player. As in Unity, an
// exception thrown by a message or a coroutine is logged and the frame goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }
    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }
    public class WaitForEndOfFrame : YieldInstruction { }
    public class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal float WaitUntil;
        internal bool Done;
        internal MonoBehaviour Owner;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        internal void Message(string method)
        {
            MethodInfo m = FindMessage(GetType(), method);
            if (m == null) return;
            object r;
            // As in Unity, an exception in a message is logged and the frame goes on.
            try { r = m.Invoke(this, null); }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); return; }
            if (r is IEnumerator e) StartCoroutine(e);
        }
        /// <summary>Calls the one-parameter method <paramref name="method"/> if this behaviour has one.</summary>
        internal void Message(string method, object arg)
        {
            MethodInfo m = null;
            for (Type t = GetType(); t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == 1 && x.GetParameters()[0].ParameterType.IsInstanceOfType(arg));
            if (m == null) return;
            try { m.Invoke(this, new[] { arg }); }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
        }
        internal void Awaken()
        {
            awoken = true;
            EngineLoop.Behaviours.Add(this);
            Message("Awake");
            if (enabled && !destroyed && gameObject.activeInHierarchy) Message("OnEnable");
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { Owner = this };
            c.Stack.Push(routine);
            EngineLoop.Coroutines.Add(c);
            EngineLoop.Step(c);
            return c;
        }
        public Coroutine StartCoroutine(string method) { return StartCoroutine(method, null); }
        public Coroutine StartCoroutine(string method, object value)
        {
            MethodInfo m = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return StartCoroutine((IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }));
        }
        public void StopCoroutine(Coroutine c) { if (c != null) c.Done = true; }
        public void StopAllCoroutines() { foreach (Coroutine c in EngineLoop.Coroutines.Where(c => c.Owner == this)) c.Done = true; }

        public void Invoke(string method, float delay) { EngineLoop.Later(delay, () => { if (!destroyed) Message(method); }); }
        public static void print(object message) { Debug.Log(message); }
    }

    /// <summary>The Unity player's frame loop: the host (example or test) calls Tick once a frame.</summary>
    public static class EngineLoop
    {
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<float, Action>> _later = new List<KeyValuePair<float, Action>>();
        static readonly List<Action> _nextFrame = new List<Action>();

        internal static void Later(float delay, Action a) { _later.Add(new KeyValuePair<float, Action>(Time.time + delay, a)); }
        /// <summary>Runs <paramref name="a"/> at the start of the next frame.</summary>
        internal static void NextFrame(Action a) { _nextFrame.Add(a); }

        /// <summary>The app loses (false) or regains (true) the focus: OnApplicationFocus to the live behaviours.</summary>
        public static void Focus(bool hasFocus) { Send("OnApplicationFocus", hasFocus); }
        /// <summary>The app is paused (true) or resumed (false): OnApplicationPause to the live behaviours.</summary>
        public static void Pause(bool paused) { Send("OnApplicationPause", paused); }
        static void Send(string message, bool arg) { foreach (MonoBehaviour b in Behaviours.ToList()) if (Runs(b)) b.Message(message, arg); }

        /// <summary>Runs one frame of <paramref name="deltaTime"/> seconds: what waits for it, Start, 2D triggers, Update, coroutines, Invoke, LateUpdate.</summary>
        public static void Tick(float deltaTime = 1f / 30f)
        {
            Time.Advance(deltaTime);
            List<Action> due = new List<Action>(_nextFrame);
            _nextFrame.Clear();
            foreach (Action a in due) a();
            Behaviours.RemoveAll(b => b.destroyed);
            foreach (MonoBehaviour b in Behaviours.ToList())
                if (!b.started && Runs(b)) { b.started = true; b.Message("Start"); }
            Physics2D.Step();
            foreach (MonoBehaviour b in Behaviours.ToList())
                if (b.started && Runs(b)) b.Message("Update");
            foreach (Coroutine c in Coroutines.ToList()) if (Time.time >= c.WaitUntil) Step(c);
            Coroutines.RemoveAll(c => c.Done);
            foreach (var l in _later.Where(l => l.Key <= Time.time).ToList()) { _later.Remove(l); l.Value(); }
            foreach (MonoBehaviour b in Behaviours.ToList())
                if (b.started && Runs(b)) b.Message("LateUpdate");
        }
        static bool Runs(MonoBehaviour b) { return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy; }

        internal static void Step(Coroutine c)
        {
            while (!c.Done)
            {
                if (c.Owner.destroyed || !c.Owner.gameObject.activeInHierarchy || c.Stack.Count == 0) { c.Done = true; return; }
                IEnumerator top = c.Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); c.Done = true; return; }
                if (!more) { c.Stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { c.Stack.Push(nested); continue; }
                if (y is WaitForSeconds w) c.WaitUntil = Time.time + w.Seconds;
                else if (y is Coroutine other) c.Stack.Push(Wait(other));
                else if (y is CustomYieldInstruction cy) c.Stack.Push(Wait(cy));
                return;
            }
        }
        static IEnumerator Wait(Coroutine other) { while (!other.Done) yield return null; }
        static IEnumerator Wait(CustomYieldInstruction y) { while (y.keepWaiting) yield return null; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }
}
