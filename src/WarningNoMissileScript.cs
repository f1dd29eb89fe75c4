/*
 * Chooses which arsenal screen to open: the attack editor when there are no attack missiles, else
 * the defense editor when there are no defense missiles, else the main arsenal. The choice
 * overwrites the public field before navigating.
 */
using UnityEngine;
using BrareLix.Model;
using BrareLix.Controller;
using UnityEngine.UI;

public class WarningNoMissileScript : BaseScreenScript {
	
	public string FactoryScreenName = "ArsenalMenu";

	public void OnButtonGoFactory()
	{
		PlayerData data = Singleton<GameController>.Instance.PlayerData;
		if (data.MissileData.Attacks.Count < 1) {
			FactoryScreenName = "ArsenalEditAttackMenu";
		} else if (data.MissileData.Defenses.Count < 1) {
			FactoryScreenName = "ArsenalEditDefenseMenu";
		} else {
			FactoryScreenName = "ArsenalMenu";
		}
		Singleton<GameController>.Instance.ScreenManager.Goto(ScreenManager.LayerName.SCREENS, FactoryScreenName);
	}
}
