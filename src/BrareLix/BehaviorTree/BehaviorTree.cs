/*
 * Defines the tree asset and its composite and decorator nodes. Tick(agent, context) counts the
 * pass and ticks the root, and nodes tick their children back through Tick(node, agent, context),
 * which records each child's status and the current tick number. At run time the Context passed
 * down and the action libraries the Action nodes share (ActionLibraries) are the only state shared
 * across nodes, while Selector and Sequence also keep their own resume index between ticks. Nodes
 * made with CreateNode or passed to SetRoot point back to this tree, and destroying the tree
 * destroys every node held in its nodes list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace BrareLix.BehaviorTree {
    [Serializable]
    public class BehaviorTree : ScriptableObject {
        public static string[] NodeTypes = { "Action",
            "Inverter",
            "Parallel",
            "RandomSelector",
            "Repeater",
            "Selector",
            "Sequence",
            "Succeeder",
            "UntilSucceed",
            "Condition" , "IxlarioCondition"};
        public delegate void NodeDidTick (Node node, Status result);

        public delegate void NodeWillTick (Node node);

        public Root rootNode;
        public bool debugMode;
        public Node currentNode;
        public NodeWillTick nodeWillTick;
        public NodeDidTick nodeDidTick;
        public List<Node> nodes = new List<Node>();
        public Dictionary<string, ActionLibrary> ActionLibraries = new Dictionary<string, ActionLibrary>();

        /// <summary>
        /// Only the root Tick overload increments this; child ticks reuse the current value, so
        /// every node ticked in one pass records the same lastTick.
        /// </summary>
        public int TotalTicks { get; private set; }

        /// <summary>
        /// Adding the root to nodes lets OnDestroy and GetNodeByGUID reach it; calling this again
        /// leaves the earlier root in the list as well.
        /// </summary>
        public void SetRoot (Root root) {
            this.rootNode = root;
            this.nodes.Add (root);
            root.behaviorTree = this;
        }
        /// <summary>
        /// Instantiate a new node of the type passed in and set the correct node properties.
        /// </summary>
        /// <typeparam name="T">The node type to instantiate</typeparam>
        /// <returns>An instantiated T node</returns>
        public T CreateNode<T>() where T : Node {
            // The new node is not added to nodes here, so OnDestroy and GetNodeByGUID only see it
            // once it has been added to that list.
            T node = CreateInstance<T>();
            node.behaviorTree = this;
            return node;
        }
        public void OnEnable () {
            // HideAndDontSave keeps the tree out of the hierarchy and out of saved scenes, and
            // Unity doesn't unload such objects by itself.
            this.hideFlags = HideFlags.HideAndDontSave;
            
        }
         
        public void OnDestroy () {
            for (int i = 0; i < nodes.Count; i++) {
                // DestroyImmediate removes each node right away rather than at the end of the
                // frame.
                DestroyImmediate(nodes[i]); 
            }
        }
        public Status Tick (GameObject agent, Context context) {
            TotalTicks++;
            var result = rootNode.Tick (agent, context);
            // The root's status and tick are stored here because no parent ticks it through the
            // node overload below.
            rootNode.lastStatus = result;
            rootNode.lastTick = TotalTicks;
            return result;
        }
        /// <summary>
        /// Ticks a node passed in and stores the result and totalticks in the node vars.
        /// </summary>
        /// <param name="node">The node to Tick</param>
        /// <param name="agent"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public Status Tick (Node node, GameObject agent, Context context) {
            // The child is ticked before currentNode is set, so a parent is recorded after all its
            // descendants; after a pass currentNode holds the outermost node ticked through this
            // overload that finished last.
            var result = node.Tick (agent, context);
            this.currentNode = node;
            node.lastStatus = result;
            node.lastTick = TotalTicks;
            return result;
        }
        /// <summary>
        /// Looks through its list of nodes and returns an instance that matches the GUID. Null if the node can't be found.
        /// </summary>
        /// <param name="GUID"></param>
        /// <returns>null if the node is not found</returns>
        public Node GetNodeByGUID(string GUID) {
           
            // Linear search over nodes; only nodes in the list can be found, and the first GUID
            // match is returned.
            for (int i = 0; i < nodes.Count; i++) {
                if (nodes[i].GUID == GUID) {
                    return nodes[i];
                }
            }
            return null;
        }
    }
    /// <summary>
    /// Selector.cs 
    /// Implementation of a selector composite: ticks its children in order until one of them returns something other than Failure,
    /// in which case the selector returns that result. If every child fails, the selector returns Failure. With rememberRunning set,
    /// the selector resumes at the child that last returned Running.
    /// 
    /// RandomSelector.cs
    /// A composite which ticks one randomly chosen child and returns its result.
    /// 
    /// </summary>
    #region Selector
    [Serializable]
    public class Selector : Composite {

        /// <summary>
        /// Remember the last node returning Running and continue running on
        /// that node.
        /// </summary>
        [SerializeField]
        private int lastRunning = 0;
        public bool rememberRunning = false;

        public override Status Tick (GameObject agent, Context context) {
            Status result;
            // With rememberRunning, children before the stored index are not re-checked while a
            // later child is still Running.
            int start = rememberRunning ? this.lastRunning : 0;
            for (int i = start; i < this.ChildCount; i++)
            {
                Node child = this.Children[i];
                result = this.behaviorTree.Tick(child, agent, context);
                if (result != Status.Failure)
                {
                    // Storing 0 on Success makes the next tick begin at the first child; e.g.
                    // children [Failure, Running] store 1, and the next tick starts at child 1
                    // without ticking child 0. lastRunning is only written when a child stops the
                    // loop.
                    this.lastRunning = result == Status.Running ? i : 0;
                    return result;
                }
            }

            // Also reached with no children, or when start is at or past ChildCount.
            return Status.Failure;
        }
        public void Serialize (ref System.Xml.XmlElement el) {
            el.SetAttribute ("remember", rememberRunning ? bool.TrueString : bool.FalseString);
        }
        public void Deserialize (System.Xml.XmlElement el) {
            // bool.Parse reads back the TrueString or FalseString text written by Serialize,
            // ignoring case, and throws FormatException on any other text.
            this.rememberRunning = bool.Parse(el.GetAttribute("remember"));
        }
    }
    #endregion

    #region RandomSelector
    [Serializable]
	public class RandomSelector : Composite
	{
		public override Status Tick (GameObject agent, Context context) {

			// Random.Next excludes its upper bound, so the index runs from 0 to ChildCount - 1.
			// Nothing is remembered, so a child that returned Running may not be chosen on the
			// next tick.
			if (this.ChildCount == 0) {
				return Status.Failure;
			}
			Status result = this.behaviorTree.Tick (this.Children [Node.r.Next (0, this.ChildCount)], agent, context);
            return result;
		}
	}
    #endregion
    #region Sequence
    [Serializable]
    public class Sequence : Composite {

        [SerializeField] private int lastRunning = 0;
        /// <summary>
        /// Remember the last node returning Running and continue running on
        /// that node.
        /// </summary>
        public bool rememberRunning = true;
        /// <summary>
        /// Ticks children in order and stops at the first that doesn't succeed, returning its
        /// status; Success only when every child from start onward succeeds. rememberRunning
        /// defaults to true here, unlike Selector.
        /// </summary>
        public override Status Tick (GameObject agent, Context context) {

            Status result;
            int start = rememberRunning ? this.lastRunning : 0;
            for (int i = start; i < this.ChildCount; i++)
            {
                Node child = this.Children[i];
                result = this.behaviorTree.Tick(child, agent, context);
                if (result != Status.Success)
                {
                    // E.g. with three children where child 1 returns Running, lastRunning becomes
                    // 1 and the next tick skips child 0; a Failure stores 0, so the sequence
                    // restarts from the top.
                    this.lastRunning = result == Status.Running ? i : 0;
                    return result;
                }

                // Reset after each success, so a sequence that completes starts from its first
                // child next time.
                this.lastRunning = 0;
            }

            return Status.Success;
        }
        public void Serialize(ref System.Xml.XmlElement el) {
            el.SetAttribute("remember", rememberRunning ? bool.TrueString : bool.FalseString);
        }
        public void Deserialize(System.Xml.XmlElement el) {
            this.rememberRunning = bool.Parse(el.GetAttribute("remember"));
        }
    }
    #endregion

    #region Parallel
    [Serializable]
    public class Parallel : Composite {

        public enum ResolutionStrategy {
            FirstSuccess,
            FirstFailure,
            FirstResolved,
            AllResolved,
        }

        public ResolutionStrategy strategy;

        public override Status Tick (GameObject agent, Context context) {
            return Status.Error;
        }
    }
    #endregion
    /// <summary>
    /// Repeater.cs
    /// Ticks the child until it has completed a preset number of repetitions, returning Running meanwhile and Success afterwards.
    ///
    /// UntilSucceed.cs
    /// Returns Running while the child fails and Success once it succeeds; other states pass through.
    /// 
    /// Inverter.cs
    /// Inverts a success/failure state, other states pass through.
    /// 
    /// Succeeder.cs
    /// Ticks the child and always returns success.
    /// </summary>

    #region Repeater
    [Serializable]
    public class Repeater : Decorator {

        [SerializeField]
        public int lastRepetition = 0;
        public int repetitions;
        public override Status Tick (GameObject agent, Context context) {
            // The count is kept in the shared context under a key made from this node's GUID so it
            // survives between ticks; the float overload of Set puts it in the map that GetFloat reads.
            string repetitionKey = "repetitionNumber" + this.GUID;
            if (!context.ContainsKey(repetitionKey)) {
                context.Set( repetitionKey, 0f);
            }
            float repetitionCount = context.GetFloat(repetitionKey);

            // E.g. repetitions = 2: ticks one and two each complete the child and return Running
            // with the count at 1 and then 2; tick three sees 2 is not below 2, clears the key and
            // returns Success, so the child runs twice over three ticks.
            if (repetitionCount < repetitions) {
                Status repeatedStatus = Status.Success;
                if (HasChild) {
                    repeatedStatus = this.behaviorTree.Tick (this.Child, agent, context);
                }
                // A Running child doesn't count as a repetition; Success and Failure both do, and
                // with no child the default Success counts each tick.
                if (repeatedStatus != Status.Running) {
                    repetitionCount++;
					context.Set (repetitionKey, repetitionCount);
                }
                return Status.Running;
            } else {
                // Removing the key resets the count, so the next tick starts a fresh cycle from
                // zero.
                context.Unset(repetitionKey);
                return Status.Success;
            }
        }

        public void Serialize(ref System.Xml.XmlElement el) {
            el.SetAttribute("repetitions", repetitions.ToString());
        }
        public void Deserialize(System.Xml.XmlElement el) {
            repetitions = int.Parse(el.GetAttribute("repetitions"));
        }
    }
    #endregion

    #region UntilSucceed
    [Serializable]
	public class UntilSucceed : Decorator {
		public override Status Tick (GameObject agent, Context context) {
			
			Status result = Status.Success;
			if (HasChild) {
				result = this.behaviorTree.Tick (Child, agent, context);
			}
            // Failure becomes Running, so the parent keeps ticking until the child succeeds; with
            // no child the default Success is returned at once. Equals boxes both enum values and
            // compares them by value.
            return (Equals(result, Status.Success) ? Status.Success : result == Status.Failure ? Status.Running : result);
        }

    }
    #endregion

    #region Inverter
    [Serializable]
    public class Inverter : Decorator {
        public override Status Tick (GameObject agent, Context context) {
            Status result = Status.Success;
            if (HasChild) {
                result = this.behaviorTree.Tick (Child, agent, context);
            }
            // With no child the default Success becomes Failure; Running and any other status pass
            // through unchanged.
            return (Equals(result, Status.Success) ? Status.Failure : result == Status.Failure ? Status.Success : result);
        }
    }
    #endregion

    #region Succeeder
    [Serializable]
    public class Succeeder : Decorator {
        public override Status Tick (GameObject agent, Context context) {

            if (HasChild) {
                // The child's status is dropped, so even a Running child reports Success to the
                // parent.
                this.behaviorTree.Tick (Child, agent, context);
            }
            return Status.Success;
        }
    }
    #endregion

}
