/*
 * Stores per-agent values for a behaviour tree in three separate dictionaries: one for floats, one
 * for strings and one for any other type. Which one a value goes into depends on the Set overload
 * the compiler picks. Each getter reads only its own dictionary and throws MissingMemberException
 * when the key is absent there, so a value stored as a string can't be read with Get or GetFloat.
 * ContainsKey and Unset cover all three maps, and one key name may live in several maps at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace BrareLix.BehaviorTree {
    /// <summary>
    ///  Hold the variables that are required for a behavior tree's nodes to access and persist throughout a tick of the tree.
    ///  This object should be instantiated once per behaviortree, tied with the GameObject being used as an agent. Create a unique
    ///  Context object for each object that runs it's own behavior tree.
    ///  The Context object will most often be used to capture local variables that result from a tick of a behavior tree so that 
    ///  later Action nodes can use them. For example, a FindPlayerAction node might store the GameObject of the player in the Context,
    ///  and later a MoveTowardsPlayerAction node could retrieve the player transform from context and move the agent closer.
    /// </summary>
    public class Context {
        #region Main context object
        /// <summary>
        /// Holds the entire object context as generic reference types. Just note that retrieval of the context requires
        /// a cast, but it allows for any variables to be stored easily.
        /// </summary>
        public Dictionary<string, object> context = new Dictionary<string, object> ();
        public Dictionary<string, float> contextFloat = new Dictionary<string, float> ();
        public Dictionary<string, string> contextString = new Dictionary<string, string> ();
        public Dictionary<string, float> AllFloats {
            get {
                return contextFloat;
            }
        }
        public Dictionary<string, string> AllStrings {
            get {
                return contextString;
            }
        }
        public Dictionary<string, object> AllGenerics {
            get {
                return context;
            }
        }
        /// <summary>
        /// True when the key is in any of the three maps, so a true result doesn't promise that a
        /// particular typed getter will succeed; Repeater checks this before calling GetFloat on a
        /// key it only ever sets as a float.
        /// </summary>
        public bool ContainsKey (string key) {
            if (context.ContainsKey (key) || contextFloat.ContainsKey (key) || contextString.ContainsKey (key))
                return true;
            return false;
        }
        public object Get (string key) {
            if (!context.ContainsKey (key))
                throw new MissingMemberException (string.Format ("Key {0} not found in the current context", key));
            return context [key];
        }
        public float GetFloat (string key) {
            if (!contextFloat.ContainsKey (key))
                throw new MissingMemberException (string.Format ("Key {0} not found in the current context", key));
            return contextFloat [key];
        }
        public string GetString (string key) {
            if (!contextString.ContainsKey (key))
                throw new MissingMemberException (string.Format ("Key {0} not found in the current context", key));
            return contextString [key];
        }
        public void Set (string key, string value) {
            contextString [key] = value;
        }

        public void Set (string key, float value) {
            contextFloat [key] = value;
        }
        /// <summary>
        /// Overload resolution prefers the string and float overloads, so only other types land
        /// here; a double such as 1.0 has no implicit conversion to float and goes into the generic
        /// map, where GetFloat won't find it.
        /// </summary>
        public void Set<T> (string key, T value) {
            context [key] = value;
        }
        /// <summary>
        /// Removes the key from every map; Dictionary.Remove on an absent key returns false without
        /// throwing, so unsetting a missing key does nothing.
        /// </summary>
        public void Unset (string key) {
            contextFloat.Remove (key);
            contextString.Remove (key);
            context.Remove (key);
        }
        #endregion
    }
}
