/*
 * Graphs as JsonUtility stores them. A GraphSerializer holds one graph under its GraphID as a list
 * of nodes, each with its id, value and outgoing edges (target node id and value); the first node
 * is the graph's entry. GetCurrentGraph builds the linked graph from these fields. A
 * ScriptableGraphs asset holds a list of such graphs:
 *   {"serializedGraphs":[{"GraphID":"g","Nodes":[{"Id":"a","Value":{..},"Edges":[{"Target":"b","Value":{..}}]},..]}]}
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Willow.Model;

namespace Willow.Unity
{
    [Serializable]
    public class GraphSerializer<TGraph, TNode, TNodeValue, TEdge, TEdgeValue>
        where TGraph : Graph<TNode, TNodeValue, TEdge, TEdgeValue>, new()
        where TNode : Node<TNode, TNodeValue, TEdge, TEdgeValue>, new()
        where TEdge : Edge<TNode, TNodeValue, TEdge, TEdgeValue>, new()
    {
        [Serializable]
        public class SerializedEdge
        {
            public string Target;
            public TEdgeValue Value;
        }

        [Serializable]
        public class SerializedNode
        {
            public string Id;
            public TNodeValue Value;
            public List<SerializedEdge> Edges = new List<SerializedEdge>();
        }

        public string GraphID;
        public List<SerializedNode> Nodes = new List<SerializedNode>();

        /// <summary>
        /// Builds the graph. An edge with no target leads to no node (it ends an FSM run); an edge
        /// to an id that no node has throws KeyNotFoundException.
        /// </summary>
        public TGraph GetCurrentGraph()
        {
            TGraph graph = new TGraph();
            var byId = new Dictionary<string, TNode>();
            foreach (SerializedNode serialized in Nodes)
            {
                TNode node = new TNode { Id = serialized.Id, Value = serialized.Value };
                byId[serialized.Id] = node;
                graph.nodes.Add(node);
            }
            for (int i = 0; i < Nodes.Count; i++)
            {
                foreach (SerializedEdge serialized in Nodes[i].Edges)
                {
                    TNode target = string.IsNullOrEmpty(serialized.Target) ? null : byId[serialized.Target];
                    graph.nodes[i].Edges.Add(new TEdge { Value = serialized.Value, TargetNode = target });
                }
            }
            graph.Entry = graph.nodes.Count > 0 ? graph.nodes[0] : null;
            return graph;
        }
    }

    public class ScriptableGraphs<TSerializer, TGraph, TNode, TNodeValue, TEdge, TEdgeValue> : ScriptableObject
        where TSerializer : GraphSerializer<TGraph, TNode, TNodeValue, TEdge, TEdgeValue>
        where TGraph : Graph<TNode, TNodeValue, TEdge, TEdgeValue>, new()
        where TNode : Node<TNode, TNodeValue, TEdge, TEdgeValue>, new()
        where TEdge : Edge<TNode, TNodeValue, TEdge, TEdgeValue>, new()
    {
        public List<TSerializer> serializedGraphs = new List<TSerializer>();
    }
}
