/*
 * Serializable data containers for a player's missiles: stock and level per missile id, the names
 * equipped for attack and defence, the production queue with its timestamp, and per-level build
 * and upgrade data. PlayerMissilesModel is the hub. Its lookups all do a linear Find on Infos by
 * Id, so the first entry wins if an id appears twice, and a missing entry counts as level 1 with
 * amount 0. AddMissile and UpgradeMissile create the entry on first use, while ConsumeMissile
 * throws when it is absent, so callers check HasMissileAmount first.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using BrareLix.Error;

namespace BrareLix
{
  namespace Model
  {
    /// <summary>
    /// Production queue where each entry groups a count under a missile name; TimeStamp holds the
    /// value passed with the last timed Add.
    /// </summary>
    [Serializable]
    public class MissileInProgressModel
    {
      public long TimeStamp;
      public List<MissileInProgress> Missiles;

      /// <summary>
      /// Count the amount of missile in production
      /// </summary>
      public int TotalInProduction {
        get {
          // Sums the per-entry counts, not the entries: one entry with number 3 and one with
          // number 2 give 5. Throws if Missiles has been set to null, whereas Add recreates the
          // list.
          return Missiles.Sum(m => m.number);
        }
      }

      /// <summary>
      /// Consctructor, nothing fancy here
      /// </summary>
      public MissileInProgressModel() {
        Missiles = new List<MissileInProgress>();
        TimeStamp = 0;
      }

      /// <summary>
      /// Helper to manage the qty of missile currently in production
      /// </summary>
      /// <param name="pPlayerMissileInProgress"></param>
      public void Add(MissileInProgress pPlayerMissileInProgress)
      {
        // Missiles is a public field that may have been set to null, so the list is recreated
        // before adding.
        if (Missiles == null)
        {
          Missiles = new List<MissileInProgress>();
        }
        Missiles.Add(pPlayerMissileInProgress);
      }

      /// <summary>
      /// Helper to manage the qty of missile currently in production
      /// </summary>
      /// <param name="pPlayerMissileInProgress"></param>
      /// <param name="pTimeStamp">new tiemAtStart</param>
      public void Add(MissileInProgress pPlayerMissileInProgress, long pTimeStamp)
      {
        if (Missiles == null)
        {
          Missiles = new List<MissileInProgress>();
        }
        Missiles.Add(pPlayerMissileInProgress);
        // Unlike the single-argument overload, this one also replaces the queue timestamp with the
        // given value.
        TimeStamp = pTimeStamp;
      }

      /// <summary>
      /// clear the missile in production
      /// </summary>
      public void Clear()
      {
        // TimeStamp is left unchanged, and this throws if Missiles is null.
        Missiles.Clear();
      }
    }


    /// <summary>
    /// A named counter; the missile menus also use it with number 1 to stand for one equipped
    /// missile per slot.
    /// </summary>
    [Serializable]
    public class MissileInProgress
    {
      public int number;
      public string name;

      /// <summary>
      /// constructor, noting fancy here
      /// </summary>
      public MissileInProgress() {
        name = string.Empty;
        number = 0;
      }

      /// <summary>
      /// increment the number of the missile and set it's name
      /// </summary>
      /// <param name="pNameMissile"></param>
      public void Add(string pNameMissile) {
        // The name is overwritten on every call, so the counter ends up under the last name
        // passed.
        name = pNameMissile;
        number++;
      }

      /// <summary>
      /// increment the number of missile
      /// </summary>
      public void Add() {
        number++;
      }

      public void Sub()
      {
        // There is no lower bound, so decrementing at 0 gives -1.
        number--;
      }
    }

    public class MissileAttackAndDef
    {
      public string Name;
      public int AttackQuantity;
      public int DefenseQuantity;
    }

    /// <summary>
    /// Build data for one level; callers index the definition's list by level minus one, and the
    /// card shows only BuildCosts[0].
    /// </summary>
    [Serializable]
    public class MissileProductionData
    {
      public long BuildTimeSec;
      public List<CostAndReward> BuildCosts;

      public MissileProductionData()
      {
        BuildCosts = new List<CostAndReward>();
        BuildTimeSec = 0;
      }
    }

    [Serializable]
    public class MissileUpgradeData
    {
      public long UpgradeTimeSec;
      public List<CostAndReward> UpgradeCosts;
      /// <summary>
      /// The card checks these with CheckConditions and shows the first one that fails under the
      /// level line.
      /// </summary>
      public List<Condition> UpgradeConditions;

      public MissileUpgradeData()
      {
        UpgradeConditions = new List<Condition>();
        UpgradeCosts = new List<CostAndReward>();
        UpgradeTimeSec = 0;
      }
    }

    [Serializable]
    public class MissionInPlayFab
    {
      public Dictionary<string, string> mission = new Dictionary<string, string>();

      public MissionInPlayFab(string pValue, string pKey)
      {
        // Note the argument order: value first, then key. Each instance holds exactly this one
        // pair.
        mission.Add(pKey, pValue);
      }
    }

    /// <summary>
    /// Keeps all of player's missile data.
    /// </summary>
    [Serializable]
    public class PlayerMissilesModel
    {
      /// <summary>
      /// Per-missile level and stock. Only one entry per Id is expected, because every lookup stops
      /// at the first match.
      /// </summary>
      public List<MissileItem> Infos;
      /// <summary>
      /// Equipped attack missile names, one per slot.
      /// </summary>
      public List<string> Attacks;
      public List<string> Defenses;
      public MissileInProgressModel Production;
      /// <summary>
      /// Contains the name of the current missile upgrading if set to "" no missile upgrading
      /// </summary>
      public string Upgrading;

      /// <summary>
      /// Constructor default
      /// </summary>
      public PlayerMissilesModel()
      {
        // Upgrading is not assigned here, so it starts as null rather than an empty string.
        Infos = new List<MissileItem>();
        Attacks = new List<string>();
        Defenses = new List<string>();
        Production = new MissileInProgressModel();
      }

      /// <summary>
      /// Get missile upgrade level
      /// </summary>
      /// <param name="pMissileId"></param>
      public int GetMissileUpgradeLvl(string pMissileId)
      {
        var missileData = Infos.Find(m => m.Id == pMissileId);
        if (missileData != null)
        {
          return missileData.Lvl;
        }
        // An unknown missile counts as level 1, the same level that AddMissile and UpgradeMissile
        // give a new entry.
        return 1;
      }

      /// <summary>
      /// Upgrade missile level
      /// </summary>
      /// <param name="pMissileId"></param>
      public void UpgradeMissile(string pMissileId)
      {
        var missileData = Infos.Find(m => m.Id == pMissileId);

        // A missing entry is created at level 1 and then incremented, so the first upgrade of an
        // unknown id yields level 2 with amount 0.
        if (missileData == null)
        {
          missileData = new MissileItem()
          {
            Id = pMissileId,
            Amount = 0,
            Lvl = 1
          };

          Infos.Add(missileData);
        }
        missileData.Lvl++;
      }

      /// <summary>
      /// Check if the user has at least pAmount missile in his inventory
      /// </summary>
      /// <param name="pMissileId"></param>
      /// <param name="pAmount"></param>
      /// <returns>Wether or not the user has the amount of the specified missile</returns>
      public bool HasMissileAmount(string pMissileId, int pAmount)
      {
        var missileData = Infos.Find(m => m.Id == pMissileId);

        if (missileData != null)
        {
          return missileData.Amount >= pAmount;
        }
        // With no entry, only a request for zero succeeds; for example, asking for 1 of an unknown
        // id returns false.
        return pAmount == 0;
      }

      /// <summary>
      /// Remove the specified amount ouf missile from inventory
      /// </summary>
      /// <param name="pMissileId"></param>
      /// <param name="pAmount"></param>
      public void ConsumeMissile(string pMissileId, int pAmount)
      {
        // Zero returns before the lookup, so consuming 0 of an unknown id does not throw.
        if (pAmount == 0) //Little optimization
        {
          return;
        }
        if (pAmount < 0)
        {
          throw new BoomizGameLogicException("[PlayerMissilesModel] Trying to consume a negative amount of missile!");
        }

        var missileData = Infos.Find(m => m.Id == pMissileId);

        if (missileData != null)
        {
          // There is no floor here: consuming 5 from an amount of 3 leaves -2, so HasMissileAmount
          // is meant to be called first.
          missileData.Amount -= pAmount;
        }
        else
        {
          throw new BoomizGameLogicException("[PlayerMissilesModel] Couldn't fing the specified missile did you call HasMissileAmount before");
        }

      }

      /// <summary>
      /// Get the amount of the specified missile
      /// </summary>
      /// <param name="pMissileId"></param>
      /// <returns>The amount of the specified missile</returns>
      public int GetMissileAmount(string pMissileId)
      {
        var missileData = Infos.Find(m => m.Id == pMissileId);

        if (missileData != null)
        {
          return missileData.Amount;
        }
        return 0;
      }

      /// <summary>
      /// Add missile to user's inventory
      /// </summary>
      /// <param name="pMissileId"></param>
      /// <param name="pAmount"></param>
      public void AddMissile(string pMissileId, int pAmount = 1)
      {
        if (pAmount == 0) //Little optimization
        {
          return;
        }
        if (pAmount < 0)
        {
          throw new BoomizGameLogicException("[PlayerMissilesModel] Trying to add a negative amount of missile!");
        }

        var missileData = Infos.Find(m => m.Id == pMissileId);

        if (missileData != null)
        {
          missileData.Amount += pAmount;
        }
        else
        {
          // The first add of an id creates its entry at level 1 with the requested amount.
          Infos.Add(new MissileItem() { Id = pMissileId, Amount = pAmount, Lvl = 1 });
        }

      }

      /// <summary>
      /// Get the total amount of missile possesed by the user
      /// </summary>
      /// <returns>The amount of missile in user's posssesion</returns>
      public int GetTotalMissileAmount()
      {
        // Sum of stock across all ids; queued production in Production is not counted.
        return Infos.Sum(i => i.Amount);
      }
    }




    /// <summary>
    /// Stock record for one missile id: its upgrade level and how many the player holds.
    /// </summary>
    [Serializable]
    public class MissileItem
    {
      public string Id;
      public int Lvl;
      public int Amount;
    }

    /// <summary>
    /// Bonus factors that all start at 1; the field initializers and the constructor set the same
    /// value.
    /// </summary>
    [Serializable]
    public class StatsBonus
    {
      public float hitPoint = 1.0f;
      public float damage = 1.0f;
      public float lifeTime = 1.0f;
      public float speed = 1.0f;

      public StatsBonus()
      {
        hitPoint = 1;
        damage = 1;
        lifeTime = 1;
        speed = 1;
      }
    }
  }
}
