/*
 * Defence variant of MissileMenuScript. It lists the player's Defenses names as one-count entries,
 * sends add and remove requests through the missile controller and refreshes only when a change
 * succeeds.
 */
using System.Collections.Generic;

using BrareLix.Controller;
using BrareLix.Model;

using UnityEngine;

public class DefenseMissileMenuScript : MissileMenuScript
{
  override protected List<MissileInProgress> GetListOfEquippedMissile()
  {
    List<MissileInProgress> pls = new List<MissileInProgress>();

    for (int i = 0; i < Singleton<GameController>.Instance.PlayerData.MissileData.Defenses.Count; i++)
    {
      string name = Singleton<GameController>.Instance.PlayerData.MissileData.Defenses[i];
      pls.Add(new MissileInProgress()
      {
        name = name,
        number = 1
      });
    }

    return pls;
  }

  override protected void OnRemoveMissilePressed(int pIndex)
  {
    // Removal is blocked while the player is in the tutorial.
    if (Singleton<GameController>.Instance.PlayerData.IsInTuto)
    {
      return;
    }

    if (_missileController.RemoveDefenseMissileAt(pIndex))
    {
      Refresh(true);
    }
  }

  override protected void OnAddMissilePressed(string pName)
  {
    // Unlike the attack menu, no selection callback can veto this add.
    if (_missileController.AddDefenseMissile(pName))
    {
      Refresh(true);
    }
  }

  protected override long GetTimestamp()
  {
    return 0;
  }

  protected override string getLockedStringInfo()
  {
    return LocalizationManager.ToLocalized("$missile_menu_defense_lock_info");
  }
}
