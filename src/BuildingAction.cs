/*
 * Base for building-specific actions. It caches the required BuildingView, and subclasses override
 * DoBuildingAction, which does nothing here.
 */
using BrareLix.Controller;
using BrareLix.Model;
using UnityEngine;

[RequireComponent(typeof(BuildingView))]
public class BuildingAction : MonoBehaviour
{
  protected BuildingView buildingView;

  // Use this for initialization
  void Awake()
  {
    buildingView = GetComponent<BuildingView>();
  }

  // Update is called once per frame
  void Update()
  {

  }

  public virtual void DoBuildingAction(Stats pMaxStats)
  {

  }
}
