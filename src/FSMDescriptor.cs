/*
 * Closes the generic graph, node, edge and serializer types over NodeValues and EdgeValues to give
 * the FSM graph types. CreateAssetMenu lets the descriptor asset be created from Unity's Assets
 * menu.
 */
using UnityEngine;
using Willow.Unity;
using BrareLix.FSM;
using Willow.Model;

[CreateAssetMenu(fileName = "FSMTests_descriptor", menuName = "Willow/Create FSMTests")]
public class FSMDescriptor : ScriptableGraphs<FSMSerializer, FSMModel, FSMNode, NodeValues, FSMEgde, EdgeValues>
{
}

[System.Serializable]
public class FSMSerializer : GraphSerializer<FSMModel, FSMNode, NodeValues, FSMEgde, EdgeValues>
{

}

public class FSMModel : Graph<FSMNode, NodeValues, FSMEgde, EdgeValues>
{
}

public class FSMNode : Node<FSMNode, NodeValues, FSMEgde, EdgeValues>
{

}

public class FSMEgde : Edge<FSMNode, NodeValues, FSMEgde, EdgeValues>
{

}
