/// <summary>
/// Spawns one shield for a building, at most once per instance: it picks whichever fight side is
/// defending, places the shield at the building's local x with fixed y and z, and sizes it by that
/// side's level for this building.
/// </summary>
public class ShieldAction : BuildingAction
{
	#region Private variables

	private bool _hasAlreadyCreatedAShield = false;

	#endregion

	#region Public functions

	public override void DoBuildingAction(BrareLix.Model.Stats pMaxStats)
	{
		if (!_hasAlreadyCreatedAShield)
		{
			BoomizFightingPlayer player = (SingletonMonoBehaviour<FightView>.Instance.Context.Player.IsDefending) ? SingletonMonoBehaviour<FightView>.Instance.Context.Player : SingletonMonoBehaviour<FightView>.Instance.Context.Opponent;
			UnityEngine.Vector3 position = new UnityEngine.Vector3(transform.localPosition.x, -58.0f, -1.05f);
			SingletonMonoBehaviour<FightView>.Instance.Context.InstantiateShield(BrareLix.Controller.GameController.Instance.DataController.GetCityEntityLevel(player.GetPlayerData(), buildingView.BuildingEntity), position, buildingView.Owner);
			_hasAlreadyCreatedAShield = true;
		}
	}
	#endregion
}
