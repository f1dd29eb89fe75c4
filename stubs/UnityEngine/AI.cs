// Stand-in for the Unity engine's navigation (UnityEngine.AI). There is no baked NavMesh: every
// point is walkable, and an agent walks straight to its destination at its speed each frame.
namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }

    public static class NavMesh
    {
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        [System.NonSerialized] Vector3? _destination;
        public float speed { get; set; } = 3.5f;
        public float stoppingDistance { get; set; }
        public bool pathPending { get { return false; } }
        public NavMeshPathStatus pathStatus { get { return NavMeshPathStatus.PathComplete; } }
        public bool SetDestination(Vector3 target)
        {
            bool first = _destination == null;
            _destination = target;
            if (first) EngineLoop.Later(0f, Walk);
            return true;
        }
        void Walk()
        {
            if (!this || _destination == null) return;
            if (isActiveAndEnabled) transform.position = Vector3.MoveTowards(transform.position, _destination.Value, speed * Time.deltaTime);
            if (Vector3.Distance(transform.position, _destination.Value) <= stoppingDistance) { _destination = null; return; }
            EngineLoop.Later(0f, Walk);
        }
    }
}
