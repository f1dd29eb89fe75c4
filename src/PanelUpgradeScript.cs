/*
 * Shows or hides a child object depending on whether the player entity's current node offers an
 * UPGRADE edge. The edge can be on the node itself or on the node reached through a RECOLT edge.
 * SetEntity stores the entity and refreshes immediately, and Refresh can be called again after the
 * entity changes.
 */
using BrareLix.Controller;
using BrareLix.Model;
using UnityEngine;
using UnityEngine.UI;

public class PanelUpgradeScript : MonoBehaviour {

    private PlayerEntity playerEntity;
    public GameObject Child;
    private EntityDefinitionModel model;
    private EntityDefinitionNode node;
	// Use this for initialization
	void Start () {
	
	}
	
    public void SetEntity(PlayerEntity pEntity)
    {
        playerEntity = pEntity;
        Refresh();
    }

    public void Refresh()
    {
        if (playerEntity != null)
        {
            model = Singleton<GameController>.Instance.EntityDefinitionController.GetGameDefinition(playerEntity.gameDefinitionId);
            node = model.FindNodeOrEntry((n) => n.Id == playerEntity.currentNode);

            // Only the first RECOLT edge's target is searched, and only when the current node has
            // no UPGRADE edge of its own.
            var edge = node.Edges.Find((e) => e.Value.actionId == "UPGRADE");
            if (edge == null)
            {
                var recolt = node.Edges.Find((e) => e.Value.actionId == "RECOLT");
                if (recolt != null) 
                {
                    edge = recolt.TargetNode.Edges.Find((e) => e.Value.actionId == "UPGRADE");
                }
            }
            if (edge != null)
            {
                Child.SetActive(true);
            }
            else
            {
                Child.SetActive(false);
            }
        }
    }

    public void DestroyGameObject ()
    {
        Destroy(gameObject);
    }
}
