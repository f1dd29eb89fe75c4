/*
 * Moves the behaviour-tree agent across the navigation mesh and picks random reachable points.
 * Each move action snaps its goal onto the mesh with NavMesh.SamplePosition and compares the
 * agent's straight-line distance to that point with the NavMeshAgent's stopping distance. While
 * outside that distance it sets a destination, drives an optional animator float and returns
 * Running; on arrival it zeroes the float and returns Success. GetRandomPosition writes a snapped
 * point under "position", which MoveToPosition reads.
 */
using System;
using BrareLix.Core;
using BrareLix.Model;
using UnityEngine;
using UnityEngine.AI;

namespace BrareLix.BehaviorTree {
    public class NavMeshActions : ActionLibrary {
        /// <summary>
        /// Static, so one value is shared by every instance. MoveToPosition caches the agent's
        /// components here and reloads them whenever the current agent has a different
        /// NavMeshAgent.
        /// </summary>
        private static UnityEngine.AI.NavMeshAgent navMeshAgent = null;

        private static bool IsInit;

        [Action, Expects("gameObject", typeof(GameObject))]
        public ActionLibrary.Status MoveToGameObject(string animationFloat, float animationFactor) {

            // The target must be stored as a GameObject under "gameObject". The components are
            // fetched into locals on every tick, and these locals hide the static fields of the
            // same names.
            UnityEngine.GameObject GAME_OBJECT = (UnityEngine.GameObject) context.Get("gameObject");

            UnityEngine.AI.NavMeshAgent navMeshAgent = this.agent.GetComponent<NavMeshAgent>();
            UnityEngine.Animator anim = agent.GetComponent<Animator>();

            NavMeshHit navMeshHit;
            // Searches within 3 units of the target, using area mask 1.
            UnityEngine.AI.NavMesh.SamplePosition(GAME_OBJECT.transform.position, out navMeshHit, 3, 1);

            float distance = UnityEngine.Vector3.Distance(this.agent.transform.position, navMeshHit.position);
            UnityEngine.Debug.DrawRay(navMeshHit.position, Vector3.up, Color.green);

            // While a path is still being computed, the action keeps waiting without reissuing the
            // destination.
            if (navMeshAgent.pathPending) {
                return ActionLibrary.Status.Running;
            }
            else if (distance > navMeshAgent.stoppingDistance) {
                // The destination is reissued on every tick until the agent is within the stopping
                // distance.
                navMeshAgent.SetDestination(navMeshHit.position);
                if(animationFloat != null)
                {
                    anim.SetFloat(animationFloat, animationFactor);
                }
                return ActionLibrary.Status.Running;
            }
            else if (distance <= navMeshAgent.stoppingDistance ) {
                if (animationFloat != null) {
                    anim.SetFloat(animationFloat, 0);
                }
                // The trailing Error branch can only be reached if distance is NaN, because any
                // other value is either above or within the stopping distance.
                return ActionLibrary.Status.Success;
            }
            else return ActionLibrary.Status.Error;
        }

        static UnityEngine.Animator anim = null;

        

        [Action, Expects("position", typeof(UnityEngine.Vector3))]
        public ActionLibrary.Status MoveToPosition(string animationFloat, float animationFactor) {

            // Refreshes the static cache on first use, or when a different agent runs this action,
            // so one library can serve several agents in turn.
            if (IsInit == false || NavMeshActions.navMeshAgent != this.agent.GetComponent<NavMeshAgent>()) {
                NavMeshActions.navMeshAgent = this.agent.GetComponent<NavMeshAgent>();
                NavMeshActions.anim = agent.GetComponent<Animator>();
                NavMeshActions.IsInit = true;
            }

            UnityEngine.AI.NavMeshHit navMeshHit;
            UnityEngine.Vector3 position = (UnityEngine.Vector3) context.Get("position");
            // Uses a 10 unit search radius, wider than the 3 units in MoveToGameObject.
            UnityEngine.AI.NavMesh.SamplePosition(position, out navMeshHit, 10f, 1);

            float distance = UnityEngine.Vector3.Distance(this.agent.transform.position, navMeshHit.position);
            UnityEngine.Debug.DrawLine(this.agent.transform.position, navMeshHit.position, Color.green);
            if (navMeshAgent.pathPending) {
                return ActionLibrary.Status.Running;
            }
            else if (navMeshAgent.pathStatus == NavMeshPathStatus.PathInvalid) {
                // An invalid path to the last destination fails here instead of being retried.
                return ActionLibrary.Status.Failure;
            }
            else if (distance > navMeshAgent.stoppingDistance) {
                navMeshAgent.SetDestination(navMeshHit.position);
                if(!string.IsNullOrEmpty(animationFloat))
                {
                    anim.SetFloat(animationFloat, animationFactor);
                }
                return ActionLibrary.Status.Running;
            }
            else if (distance <= navMeshAgent.stoppingDistance ) {
                if(!string.IsNullOrEmpty(animationFloat)) {
                    anim.SetFloat(animationFloat, 0);
                }
                return ActionLibrary.Status.Success;
            }
            else return ActionLibrary.Status.Error;
        }

        [Action
         , OutputsAttribute("position", typeof(UnityEngine.Vector3))
                    ]
        public ActionLibrary.Status GetRandomPosition(float radius) {
            UnityEngine.Vector2 randomPos = UnityEngine.Random.insideUnitCircle;

            // A random point inside the unit circle is scaled by radius onto the XZ plane around
            // the agent. With radius 10 and a sample of (0.5, -0.2), the offset is (5, 0, -2).
            UnityEngine.Vector3 randomPosition = this.agent.transform.position + new UnityEngine.Vector3(randomPos.x, 0, randomPos.y) * radius;
            NavMeshHit nm;
            // The point is snapped to the mesh within 5 units. If no mesh is nearby, the action
            // fails and leaves "position" unchanged.
            bool pointAvailable = UnityEngine.AI.NavMesh.SamplePosition(randomPosition, out nm, 5f, 1);
            if(pointAvailable)
            {
                context.Set("position", nm.position);
                return ActionLibrary.Status.Success;
            }
            return ActionLibrary.Status.Failure;
        }
    }
}
