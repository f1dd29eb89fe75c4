// Stand-in for the Unity engine (UnityEngine.Events): UnityAction delegates and UnityEvent, whose
// Invoke runs the listeners added to it.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        protected readonly List<Delegate> Listeners = new List<Delegate>();
        public void RemoveAllListeners() { Listeners.Clear(); }
        protected void Run(Action<Delegate> call) { foreach (Delegate d in Listeners.ToArray()) call(d); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Listeners.Add(call); }
        public void RemoveListener(UnityAction call) { Listeners.Remove(call); }
        public void Invoke() { Run(d => ((UnityAction)d)()); }
    }
}
