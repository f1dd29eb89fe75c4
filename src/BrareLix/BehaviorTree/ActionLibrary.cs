/*
 * Base of the classes whose [Action] methods a behaviour tree calls: each library reads and writes
 * the agent's Context and may act on the agent's GameObject. The attributes name an action's
 * Context inputs (Expects) and outputs (Outputs) by key and type.
 */
using System;
using UnityEngine;

namespace BrareLix.BehaviorTree
{
    public class ActionLibrary
    {
        public enum Status
        {
            Success,
            Failure,
            Running,
            Error
        }

        public Context context;
        public GameObject agent;

        public ActionLibrary() { }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ActionAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class ExpectsAttribute : Attribute
    {
        public ExpectsAttribute(string pKey, Type pType) { }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class OutputsAttribute : Attribute
    {
        public OutputsAttribute(string pKey, Type pType) { }
    }
}
