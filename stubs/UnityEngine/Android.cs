// Stand-in for the Unity engine's Java bridge (UnityEngine.AndroidJavaClass) on a device with no Java
// side: each static call is logged and does nothing else.

namespace UnityEngine
{
    public class AndroidJavaClass
    {
        readonly string _className;

        public AndroidJavaClass(string className) { _className = className; }

        public void CallStatic(string methodName, params object[] args)
        {
            Debug.Log("[AndroidJavaClass] " + _className + "." + methodName + "(" + string.Join(", ", args) + ")");
        }
    }
}
