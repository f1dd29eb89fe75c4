/*
 * The fight of the tutorial, against a scripted opponent: the player attacks a DefenseTutorial when
 * IsAttackTutorial is set and defends against an AttackTutorial otherwise, both on the player's own
 * data. TutorialManager creates it and drives it (it pauses the fight during its dialogs, so there is
 * no time limit: the fight ends when the defence falls). Once the fight scene has built it, it tells
 * TutorialManager that the scene is loaded. At the end, a won fight credits the fixed RB, NS and BF
 * rewards, then OnTutorialFightEnd is raised.
 */
using System;
using System.Collections.Generic;
using BrareLix.Controller;
using BrareLix.Model;
using UnityEngine;

public class TutorialFight : LocalFight
{
	public int RbReward;
	public int NsReward;
	public int BfReward;
	public bool IsAttackTutorial;
	public CameraAction CameraEvent;

	public event Action OnTutorialFightEnd;

	public override void PreInit()
	{
		// A context kept from an earlier tutorial fight gets the players of this one's sides
		if (Player != null)
		{
			Destroy(Player);
			Destroy(Opponent);
		}

		PlayerData playerData = GameController.Instance.PlayerData;
		if (IsAttackTutorial)
		{
			InitFightingPlayers<HumanPlayerAttack, DefenseTutorial>(playerData, playerData);
		}
		else
		{
			InitFightingPlayers<HumanPlayerDefense, AttackTutorial>(playerData, playerData);
		}
	}

	public override void InitBattle(float pDuration = 120)
	{
		base.InitBattle(pDuration);

		if (TutorialManager.IsInstantiated)
		{
			TutorialManager.Instance.IsLoaded = true;
		}
	}

	public override void CheckForGameOver()
	{
		if (State == FightState.Running && isDefenseDefeated())
		{
			SetFightOver();
		}
	}

	public override void NotifyGameOver()
	{
		bool defenseDefeated = isDefenseDefeated();
		bool playerWin = Player.IsDefending != defenseDefeated;

		List<CostAndReward> rewards = new List<CostAndReward>();
		if (playerWin)
		{
			addReward(rewards, CostAndRewardType.RedBar, RbReward);
			addReward(rewards, CostAndRewardType.NukeNSoda, NsReward);
			addReward(rewards, CostAndRewardType.BlueFizz, BfReward);
			if (rewards.Count > 0)
			{
				networkController.CreditRewards(Player.GetPlayerData().CreditRewards(rewards));
			}
		}

		SingletonMonoBehaviour<FightView>.Instance.ExplodeEverything();

		BaseScreenScript screen = GameController.Instance.ScreenManager.Goto(ScreenManager.LayerName.SCREENS, "ResultMatch");
		if (screen != null && screen.GetComponent<ResultMatchScript>() != null)
		{
			screen.GetComponent<ResultMatchScript>().SetAnimationData(playerWin, rewards);
		}

		State = FightState.Exit;

		if (OnTutorialFightEnd != null)
		{
			OnTutorialFightEnd();
		}
	}

	private static void addReward(List<CostAndReward> pRewards, CostAndRewardType pType, int pAmount)
	{
		if (pAmount > 0)
		{
			pRewards.Add(new CostAndReward { type = pType, amount = pAmount });
		}
	}
}
