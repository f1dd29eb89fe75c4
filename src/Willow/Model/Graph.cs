/*
 * A directed graph of typed nodes and edges: each node has an id, a value and its outgoing edges;
 * each edge a value and the node it leads to. The graph starts at its Entry node. Graphs may hold
 * cycles (a production cycle leads back to its node), so searches remember the nodes they visited.
 */
using System;
using System.Collections.Generic;

namespace Willow.Model
{
    public class Graph<TNode, TNodeValue, TEdge, TEdgeValue>
        where TNode : Node<TNode, TNodeValue, TEdge, TEdgeValue>
        where TEdge : Edge<TNode, TNodeValue, TEdge, TEdgeValue>
    {
        internal readonly List<TNode> nodes = new List<TNode>();

        public TNode Entry { get; internal set; }

        /// <summary>
        /// First node of the graph (in the order it was built) that matches, or null.
        /// </summary>
        public TNode FindNode(Predicate<TNode> pPredicate)
        {
            return nodes.Find(pPredicate);
        }
    }

    public class Node<TNode, TNodeValue, TEdge, TEdgeValue>
        where TNode : Node<TNode, TNodeValue, TEdge, TEdgeValue>
        where TEdge : Edge<TNode, TNodeValue, TEdge, TEdgeValue>
    {
        public string Id { get; internal set; }
        public TNodeValue Value { get; internal set; }
        public List<TEdge> Edges { get; } = new List<TEdge>();

        /// <summary>
        /// Nearest node reachable through outgoing edges that matches, breadth first, or null.
        /// This node itself is a candidate only when a cycle leads back to it.
        /// </summary>
        public TNode FindNodeInChildren(Predicate<TNode> pPredicate)
        {
            var visited = new HashSet<TNode>();
            var queue = new Queue<TNode>();
            foreach (TEdge edge in Edges)
            {
                queue.Enqueue(edge.TargetNode);
            }
            while (queue.Count > 0)
            {
                TNode node = queue.Dequeue();
                if (node == null || !visited.Add(node))
                {
                    continue;
                }
                if (pPredicate(node))
                {
                    return node;
                }
                foreach (TEdge edge in node.Edges)
                {
                    queue.Enqueue(edge.TargetNode);
                }
            }
            return null;
        }
    }

    public class Edge<TNode, TNodeValue, TEdge, TEdgeValue>
        where TNode : Node<TNode, TNodeValue, TEdge, TEdgeValue>
        where TEdge : Edge<TNode, TNodeValue, TEdge, TEdgeValue>
    {
        public TEdgeValue Value { get; internal set; }
        public TNode TargetNode { get; internal set; }
    }
}
