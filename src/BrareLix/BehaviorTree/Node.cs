/*
 * Base of every behaviour-tree node: the tree it belongs to, its last status and tick (written by
 * BehaviorTree.Tick), an id, and Tick, which runs the node once over the agent and its Context.
 * Composite holds an ordered list of children, Decorator at most one child, and Root is the
 * decorator a tree starts from.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrareLix.BehaviorTree
{
    [Serializable]
    public abstract class Node : ScriptableObject
    {
        public static System.Random r = new System.Random();

        public BehaviorTree behaviorTree;
        public Status lastStatus;
        public int lastTick;
        public string GUID = Guid.NewGuid().ToString();

        public abstract Status Tick(GameObject agent, Context context);
    }

    [Serializable]
    public abstract class Composite : Node
    {
        public List<Node> Children = new List<Node>();

        public int ChildCount
        {
            get { return Children.Count; }
        }
    }

    [Serializable]
    public abstract class Decorator : Node
    {
        public Node Child;

        public bool HasChild
        {
            get { return Child != null; }
        }
    }

    [Serializable]
    public class Root : Decorator
    {
        public override Status Tick(GameObject agent, Context context)
        {
            Status result = Status.Success;
            if (HasChild)
            {
                result = behaviorTree.Tick(Child, agent, context);
            }
            return result;
        }
    }
}
