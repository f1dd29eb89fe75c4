// Stand-in for the Unity engine's animation (Animator, StateMachineBehaviour, legacy Animation,
// AnimationCurve). Nothing animates: an Animator keeps its parameters and the last state played,
// which GetCurrentAnimatorStateInfo reports; state machine callbacks are never raised.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal string Name;
        public bool IsName(string name) { return Name == name || (Name != null && Name.EndsWith("." + name)); }
    }

    public class Animator : Behaviour
    {
        [NonSerialized] readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();
        [NonSerialized] string _state;
        /// <summary>
        /// The trigger stays set, since no transition ever consumes and resets it as Unity's
        /// Animator does.
        /// </summary>
        public void SetTrigger(string name) { _parameters[name] = true; }
        public void SetBool(string name, bool value) { _parameters[name] = value; }
        public bool GetBool(string name) { return Get<bool>(name); }
        public void SetFloat(string name, float value) { _parameters[name] = value; }
        public float GetFloat(string name) { return Get<float>(name); }
        public void SetInteger(string name, int value) { _parameters[name] = value; }
        public int GetInteger(string name) { return Get<int>(name); }
        T Get<T>(string name) { object v; return _parameters.TryGetValue(name, out v) && v is T t ? t : default(T); }

        public void Play(string stateName) { _state = stateName; }
        public void Play(string stateName, int layer, float normalizedTime) { _state = stateName; }
        /// <summary>
        /// The layer index is ignored; the info only holds the name last passed to Play, which
        /// IsName matches whole or as a dotted suffix.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { Name = _state }; }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash) { }
        public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash) { }
    }

    /// <summary>Legacy animation: nothing plays.</summary>
    public class Animation : Behaviour
    {
        public bool Play(string animation) { return true; }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value;
    }

    /// <summary>A curve through its keys, linear between them (Unity's are smooth).</summary>
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            Keyframe[] k = keys.OrderBy(f => f.time).ToArray();
            if (time <= k[0].time) return k[0].value;
            for (int i = 1; i < k.Length; i++)
                if (time <= k[i].time) return Mathf.Lerp(k[i - 1].value, k[i].value, (time - k[i - 1].time) / (k[i].time - k[i - 1].time));
            return k[k.Length - 1].value;
        }
    }
}
