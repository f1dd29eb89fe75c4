/*
 * Lab screen built on BoomizSelection: each missile card it creates also shows upgrade details,
 * and clicking it opens the BuildingUpgrade screen filled with that missile's current state,
 * upgrade cost, unlock condition and upgrade time, all read from the MissileController for the
 * current player.
 */
using UnityEngine;
using UnityEngine.UI;
using BrareLix.Controller;
using BrareLix.Model;

public class GeoLabScreen : BoomizSelection
{
	#region MonoBehaviour's functions

	// Use this for initialization
	void Start ()
	{

	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}

	#endregion

	#region Protected Functions

	protected override GameObject CreateMissileCartouche(string pName)
	{
		GameObject mb = base.CreateMissileCartouche(pName);

		if (mb != null)
		{
			mb.GetComponent<BoomizCartouche>().DisplayUpgradeInformations();

			Button button = mb.GetComponent<Button>();
			
			// The lambda captures pName, so each card's button opens the upgrade screen for its
			// own missile.
			button.onClick.AddListener(() =>
			{
				onUpgradeClick(pName);
			});
		}

		return mb;
	}

	#endregion

	#region Private functions

	void onUpgradeClick(string pName)
	{
		MissileController missileController = Singleton<GameController>.Instance.MissileController;
		PlayerMissile missile = missileController.GetPlayerMissile(Singleton<GameController>.Instance.PlayerData, pName);
		ScreenManager screenManager = Singleton<GameController>.Instance.ScreenManager;
		GameObject gameObject = screenManager.GotoScreen("BuildingUpgrade", true);

		gameObject.GetComponent<LaunchBuildingUpgrade>().SetEntity(missile, missileController.GetMissileCostToUpgrade(pName), missileController.GetMissileConditionToUnlockLevel(pName), missileController.GetTimeToUpgradeMissile(pName));
	}

	#endregion
}
