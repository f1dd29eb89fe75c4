// Stand-in for the Unity engine's Java bridge (UnityEngine.AndroidJavaClass) on a device with no Java
// side: each static call is recorded in Calls (class name, method, arguments) and logged, and does
// nothing else.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaClass
    {
        public static readonly List<(string ClassName, string Method, object[] Args)> Calls = new List<(string, string, object[])>();

        readonly string _className;

        public AndroidJavaClass(string className) { _className = className; }

        public void CallStatic(string methodName, params object[] args)
        {
            Calls.Add((_className, methodName, args));
            Debug.Log("[AndroidJavaClass] " + _className + "." + methodName + "(" + string.Join(", ", args) + ")");
        }
    }
}
