/*
 * Spawns one EMP at a fixed point 10 units above the origin the first time the action runs; later
 * calls do nothing.
 */
using BrareLix.Controller;
using BrareLix.Model;
using UnityEngine;

public class EmpAction : BuildingAction
{
  private bool _hasBeenUsed;

  public override void DoBuildingAction(Stats pMaxStats)
  {

    if (!_hasBeenUsed)
    {
      var newPos = new Vector3(0, 10, 0);
      SingletonMonoBehaviour<FightView>.Instance.Context.InstantiateEMP(newPos);
      _hasBeenUsed = true;
    }


  }
}
