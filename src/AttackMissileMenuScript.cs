/*
 * Attack variant of MissileMenuScript. It lists the player's Attacks names as one-count entries,
 * sends add and remove requests through the missile controller and refreshes the menu only when a
 * change succeeds. The number of free slots equals the count of attack_whale entities on the map.
 */
using System.Collections.Generic;

using BrareLix.Controller;
using BrareLix.Model;

public class AttackMissileMenuScript : MissileMenuScript
{
  override protected List<MissileInProgress> GetListOfEquippedMissile()
  {
    List<MissileInProgress> pls = new List<MissileInProgress>();

    for (int i = 0; i < Singleton<GameController>.Instance.PlayerData.MissileData.Attacks.Count; i++)
    {
      string name = Singleton<GameController>.Instance.PlayerData.MissileData.Attacks[i];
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

    if (_missileController.RemoveAttackMissileAt(pIndex))
    {
      Refresh(true);
    }
  }

  override protected int GetQuantitySlotAvalable()
  {
    return Singleton<GameController>.Instance.PlayerData.GetAmountOnTheMap("attack_whale");
  }

  override protected void OnAddMissilePressed(string pName)
  {
    // The optional selection callback can veto the add. A null callback lets every add through.
    if (OnBoomizSelection_Internal != null && !OnBoomizSelection_Internal(pName))
    {
      return;
    }

    if (_missileController.AddAttackMissile(pName))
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
    return LocalizationManager.ToLocalized("$missile_menu_attack_lock_info");
  }
}
