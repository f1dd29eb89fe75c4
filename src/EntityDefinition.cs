/*
 * An editor-created asset that stores entity definition graphs through Willow's ScriptableGraphs,
 * binding the serializer, model, node, state, edge and action types.
 */
using UnityEngine;
using BrareLix.Model;

[CreateAssetMenu(fileName = "GameDefinition", menuName = "Kaboom/Create GameDefinition")]
public class EntityDefinition : Willow.Unity.ScriptableGraphs<EntityDefinitionSerializer, EntityDefinitionModel, EntityDefinitionNode, EntityState, EntityDefinitionEdge, EntityAction>
{
	
}
