/*
 * Keeps two sets of stat values for a networked object: base values, and current values equal to
 * the base with every stored modifier applied on top. Modifiers arrive from a definition or from a
 * power level. Each is filed per stat name in a debuffable or non-debuffable list, and each stored
 * one bumps a per-parent counter in activePowers. RecomputeModifiers rebuilds one stat and
 * RecomputeCurrentStats rebuilds every base stat, both by copying the base value and chaining
 * ApplyBuffModifier over the lists. Update rebuilds all stats each frame and drops expired
 * modifiers, while a Debuff clears the debuffable lists in one go.
 */
using UnityEngine;
using BrareLix.Controller;
using BrareLix.Error;
using BrareLix.Model;
using System.Collections.Generic;

public class StatsHandler : Photon.MonoBehaviour
{
    /// <summary>
    /// Raw stat values; punctual modifiers write here permanently, and every recompute starts from
    /// these.
    /// </summary>
    protected Stats BaseStats
    {
        get;
        set;
    }

    /// <summary>
    /// Base values after modifiers; only the recompute steps, ApplyBuffModifier and Update write
    /// it, and GetCurrentStat reads it.
    /// </summary>
    protected Stats ModifiedStats
    {
        get;
        set;
    }

    /// <summary>
    /// Write-only: replaces the base stats object and rebuilds the current value of every key it
    /// holds.
    /// </summary>
    public Stats CurrentStats
    {
        set
        {
            BaseStats = value;
            RecomputeCurrentStats();
        }
    }

    /// <summary>
    /// Modifiers per stat name that a Debuff leaves in place; for the same stat they are applied
    /// before the debuffable ones.
    /// </summary>
    public Dictionary<string, List<ModifierHandler>> _NonDebuffableModifiers;
    /// <summary>
    /// Modifiers per stat name that RemoveAllDebuffableModifiers discards in one go.
    /// </summary>
    public Dictionary<string, List<ModifierHandler>> _DebuffableModifiers;

    public Stats MaxStats { get; set; }

    public Stats ExplosionStats { get; set; }

    /// <summary>
    /// Count of stored modifiers per parent id, raised on each Debuffable or NonDebuffable add and
    /// lowered on removal, so a power applied twice holds 2. Entries stay at zero rather than being
    /// removed.
    /// </summary>
    public Dictionary<string, int> activePowers = new Dictionary<string, int>();

    /// <summary>
    /// Starts with empty dictionaries and stats so lookups and recomputes work before CurrentStats
    /// is assigned.
    /// </summary>
    public StatsHandler()
        : base()
    {
        _NonDebuffableModifiers = new Dictionary<string, List<ModifierHandler>>();
        _DebuffableModifiers = new Dictionary<string, List<ModifierHandler>>();

        BaseStats = new Stats();
        ModifiedStats = new Stats();
    }

    /// <summary>
    /// Existence is judged on the base stats alone.
    /// </summary>
    public bool HasStat(string pStatName)
    {
        return BaseStats.HasStat(pStatName);
    }

    public bool HasStat(StatType pStatString)
    {
        return BaseStats.HasStat(pStatString);
    }

    public float GetBaseStat(string pStatsName)
    {
        return BaseStats.GetStat(pStatsName);
    }

    public float GetCurrentStat(string pStatsName)
    {
        return ModifiedStats.GetStat(pStatsName);
    }

    public float GetCurrentStat(StatType pStatString)
    {
        return ModifiedStats.GetStat(pStatString);
    }


    public float GetBaseStat(StatType pStatString)
    {
        return BaseStats.GetStat(pStatString);
    }

    public void SetBaseStat(string pStatsName, float pValue)
    {
        BaseStats.SetStat(pStatsName, pValue); // Set base stat
        RecomputeModifiers(pStatsName);
    }

    public void SetBaseStat(StatType pStatType, float pValue)
    {
        BaseStats.SetStat(pStatType, pValue); // Set base stat
        RecomputeModifiers(pStatType);
    }

    /// <summary>
    /// Rebuilds every base stat from scratch; a key with no modifier ends up equal to its base
    /// value.
    /// </summary>
    public void RecomputeCurrentStats()
    {
        foreach (string statKey in BaseStats.AllKeys)
        {
            ModifiedStats.SetStat(statKey, BaseStats.GetStat(statKey));

            if (_NonDebuffableModifiers.ContainsKey(statKey))
            {
                foreach (ModifierHandler mod in _NonDebuffableModifiers[statKey])
                {
                    ApplyBuffModifier(mod);
                }
            }

            if (_DebuffableModifiers.ContainsKey(statKey))
            {
                foreach (ModifierHandler mod in _DebuffableModifiers[statKey])
                {
                    ApplyBuffModifier(mod);
                }
            }
        }
    }

    public void RecomputeModifiers(StatType pStatString)
    {
        RecomputeModifiers(Stats.EnumStatsToString(pStatString));
    }

    /// <summary>
    /// Resets the stat to its base value, then applies the non-debuffable and then the debuffable
    /// modifiers in insertion order. Non-punctual modifiers read the running current value, so
    /// order matters: base 100 with Add 10 then Mult 2 gives 220, and the reverse order gives 210.
    /// </summary>
    public void RecomputeModifiers(string pStatName)
    {
        string statKey = pStatName;
        ModifiedStats.SetStat(statKey, BaseStats.GetStat(statKey));

        if (_NonDebuffableModifiers.ContainsKey(statKey))
        {
            foreach (ModifierHandler mod in _NonDebuffableModifiers[statKey])
            {
                ApplyBuffModifier(mod);
            }

        }
        if (_DebuffableModifiers.ContainsKey(statKey))
        {
            foreach (ModifierHandler mod in _DebuffableModifiers[statKey])
            {
                ApplyBuffModifier(mod);
            }
        }
    }

    /// <summary>
    /// Files a modifier built from the definition under its stat name and recomputes that stat. A
    /// punctual buff is applied once to the base value and not stored, and a Debuff removes all
    /// debuffable modifiers instead of storing one.
    /// </summary>
    public virtual void AddModifierFromDefinition(string pParentId, ModifierDefinition pModifier)
    {
        ModifierHandler modifier = new ModifierHandler(pParentId, pModifier);

        switch (modifier.Category)
        {
            case ModifierCategory.Buff:
                switch (modifier.Type)
                {
                    // The parent count goes up before the modifier is stored, matching the
                    // decrement when Update or a Debuff removes it.
                    case ModifierType.Debuffable:
                        {
                            // Add to number of buff applied
                            if (activePowers.ContainsKey(pParentId))
                                activePowers[pParentId]++;
                            else
                                activePowers.Add(pParentId, 1);

                            if (_DebuffableModifiers.ContainsKey(modifier.StatName))
                            {
                                _DebuffableModifiers[modifier.StatName].Add(modifier);
                            }
                            else
                            {
                                _DebuffableModifiers.Add(modifier.StatName, new List<ModifierHandler> { modifier });
                            }

                            // Makes the new modifier show in the current value right away rather
                            // than at the next Update.
                            RecomputeModifiers(modifier.StatName);
                            break;
                        }
                    case ModifierType.NonDebuffable:
                        {
                            // Add to number of buff applied
                            if (activePowers.ContainsKey(pParentId))
                                activePowers[pParentId]++;
                            else
                                activePowers.Add(pParentId, 1);

                            if (_NonDebuffableModifiers.ContainsKey(modifier.StatName))
                            {
                                _NonDebuffableModifiers[modifier.StatName].Add(modifier);
                            }
                            else
                            {
                                _NonDebuffableModifiers.Add(modifier.StatName,
                                    new List<ModifierHandler> { modifier });
                            }

                            RecomputeModifiers(modifier.StatName);
                            break;
                        }
                    // Punctual buffs change BaseStats directly and are never kept in either list,
                    // so they are not counted in activePowers and a Debuff cannot remove them.
                    case ModifierType.Punctual:
                        {
                            ApplyBuffModifier(modifier);
                            break;
                        }
                }
                break;
            case ModifierCategory.Debuff:
                {
                    RemoveAllDebuffableModifiers();
                    // Clearing the lists alone would leave the removed modifiers' effects in the
                    // current values; this rebuilds them from base.
                    RecomputeCurrentStats(); //Update current stat
                    break;
                }
            default:
                {
                    Debug.LogWarningFormat("Cannot apply '{0}' on element '{1}'", modifier.Category, gameObject.name);
                    break;
                }
        }
    }

    /// <summary>
    /// Add modifier from definition taken from power definition
    /// </summary>
    /// <param name="pPowerId">Power identifier.</param>
    /// <param name="pPowerLevel">Power level.</param>
    /// <param name="pModifierIndex">Modifier index in modifier array</param>
    public virtual void AddModifier(string pPowerId, int pPowerLevel, int pModifierIndex)
    {
        // Power levels are 1-based: level 1 reads ModifierPerLevel[0]. From here on the handling
        // matches AddModifierFromDefinition, with the power id as parent.
        PowerDefinition power = GameController.Instance.FightEntityController.GetFightEntityDefinition<PowerDefinition>(pPowerId);
        ModifierPerLevel modifierPerLevel = power.ModifierPerLevel[pPowerLevel - 1];
        ModifierDefinition modificationDef = modifierPerLevel.modifiers[pModifierIndex];
        ModifierHandler modifier = new ModifierHandler(pPowerId, modificationDef);


        switch (modifier.Category)
        {
            case ModifierCategory.Buff:
                switch (modifier.Type)
                {
                    case ModifierType.Debuffable:
                        {
                            // Add to number of buff applied
                            if (activePowers.ContainsKey(pPowerId))
                                activePowers[pPowerId]++;
                            else
                                activePowers.Add(pPowerId, 1);

                            if (_DebuffableModifiers.ContainsKey(modifier.StatName))
                            {
                                _DebuffableModifiers[modifier.StatName].Add(modifier);
                            }
                            else
                            {
                                _DebuffableModifiers.Add(modifier.StatName, new List<ModifierHandler> { modifier });
                            }

                            RecomputeModifiers(modifier.StatName);
                            break;
                        }
                    case ModifierType.NonDebuffable:
                        {
                            // Add to number of buff applied
                            if (activePowers.ContainsKey(pPowerId))
                                activePowers[pPowerId]++;
                            else
                                activePowers.Add(pPowerId, 1);

                            if (_NonDebuffableModifiers.ContainsKey(modifier.StatName))
                            {
                                _NonDebuffableModifiers[modifier.StatName].Add(modifier);
                            }
                            else
                            {
                                _NonDebuffableModifiers.Add(modifier.StatName,
                                    new List<ModifierHandler> { modifier });
                            }

                            RecomputeModifiers(modifier.StatName);
                            break;
                        }
                    case ModifierType.Punctual:
                        {
                            ApplyBuffModifier(modifier);
                            break;
                        }
                }
                break;
            case ModifierCategory.Debuff:
                {
                    RemoveAllDebuffableModifiers();
                    RecomputeCurrentStats(); //Update current stat
                    break;
                }
            default:
                {
                    Debug.LogWarningFormat("Cannot apply '{0}' on element '{1}'", modifier.Category, gameObject.name);
                    break;
                }
        }
    }

    /// <summary>
    /// Lowers the parent counter once per discarded modifier before clearing; the caller must
    /// recompute stats afterwards to drop their effects.
    /// </summary>
    public virtual void RemoveAllDebuffableModifiers()
    {
        foreach (List<ModifierHandler> modifiers in _DebuffableModifiers.Values)
        {
            foreach (ModifierHandler modifier in modifiers)
            {
                if (!string.IsNullOrEmpty(modifier.ParentPowerID))
                {
                    activePowers[modifier.ParentPowerID]--;
                }
            }
        }
        _DebuffableModifiers.Clear();
    }

	/// <summary>
	/// Applies modifier with no debuff or when this stat has no modifier (a simple Set)
	/// </summary>
	/// <param name="pModifier">modifier to compute</param>
	public virtual void ApplyBuffModifier(ModifierHandler pModifier)
	{
		// First use activates the modifier; one that was activated and is no longer active has
		// expired and changes nothing.
		if (pModifier.IsActive == false && pModifier.HasBeenActived == false)
		{
			pModifier.Activate();
		}
		else if (pModifier.IsActive == false && pModifier.HasBeenActived == true)
		{
			return;
		}

		// Punctual modifiers work from the base value, others from the current value so they stack
		// on the modifiers applied before them.
		float baseValue = 0;
		if (pModifier.Type == ModifierType.Punctual)
		{
			baseValue = BaseStats.GetStat(pModifier.StatName);
		}
		else
		{
			baseValue = ModifiedStats.GetStat(pModifier.StatName);
		}

		float fTmpValue = baseValue;
		switch (pModifier.Operand)
		{
			case Operand.Add:
				if (!pModifier.IsPercent)
				{
					fTmpValue += pModifier.Value;
				}
				else if (pModifier.IsPercent)
				{
					// The percentage is taken of the value before this modifier: 10 percent added
					// to 200 gives 220.
					fTmpValue += baseValue * (pModifier.Value / 100f);
				}
				break;
			case Operand.Sub:
				if (!pModifier.IsPercent)
				{
					fTmpValue -= pModifier.Value;
				}
				else if (pModifier.IsPercent)
				{
					fTmpValue -= baseValue * (pModifier.Value / 100f);
				}
				break;
			case Operand.Mult:
				if (!pModifier.IsPercent)
				{
					fTmpValue *= pModifier.Value;
				}
				else if (pModifier.IsPercent)
				{
					// Percent multiplies by Value/100: Value 150 turns 40 into 60.
					fTmpValue *= (pModifier.Value / 100f);
				}
				break;
			case Operand.Equals:
				if (!pModifier.IsPercent)
				{
					fTmpValue = pModifier.Value;
				}
				else if (pModifier.IsPercent)
				{
					// Percent Equals sets a fraction of the prior value: Value 50 turns 80 into
					// 40.
					fTmpValue = baseValue * (pModifier.Value / 100f);
				}
				break;
		}

		if (pModifier.Type == ModifierType.Punctual)
		{
			// A punctual result becomes the new base, so RecomputeModifiers reapplies the stored
			// modifiers on top of it.
			BaseStats.SetStat(pModifier.StatName, fTmpValue);
			RecomputeModifiers(pModifier.StatName);
		}
		else
		{
			ModifiedStats.SetStat(pModifier.StatName, fTmpValue);
		}
	}

    /// <summary>
    /// Runs each frame while either dictionary holds a key, even one with an empty list. It
    /// rebuilds every base stat as RecomputeCurrentStats does, and prunes expired modifiers along
    /// the way.
    /// </summary>
    protected virtual void Update()
    {
        if (_DebuffableModifiers.Count > 0 || _NonDebuffableModifiers.Count > 0)
        {
            foreach (string statKey in BaseStats.AllKeys)
            {
                ModifiedStats.SetStat(statKey, BaseStats.GetStat(statKey));

                if (_NonDebuffableModifiers.ContainsKey(statKey))
                {
                    // Walks backwards so RemoveAt does not shift entries still to be visited.
                    for (int i = _NonDebuffableModifiers[statKey].Count - 1; i >= 0; --i)
                    {
                        ModifierHandler modifier = _NonDebuffableModifiers[statKey][i];

                        // Modifiers never activated are neither applied nor removed here.
                        if (modifier.IsActive)
                        {
                            ApplyBuffModifier(modifier);
                        }
                        else if (modifier.IsActive == false && modifier.HasBeenActived)
                        {
                            if (!string.IsNullOrEmpty(_NonDebuffableModifiers[statKey][i].ParentPowerID))
                            {
                                // An expired modifier gives back its count to the parent power
                                // before it leaves the list.
                                activePowers[_NonDebuffableModifiers[statKey][i].ParentPowerID]--;
                            }

                            _NonDebuffableModifiers[statKey].RemoveAt(i);
                        }
                    }
                }

                if (_DebuffableModifiers.ContainsKey(statKey))
                {
                    for (int i = _DebuffableModifiers[statKey].Count - 1; i >= 0; --i)
                    {
                        ModifierHandler modifier = _DebuffableModifiers[statKey][i];

                        if (modifier.IsActive)
                        {
                            ApplyBuffModifier(modifier);
                        }
                        else if (modifier.IsActive == false && modifier.HasBeenActived)
                        {
                            if (!string.IsNullOrEmpty(_DebuffableModifiers[statKey][i].ParentPowerID))
                            {
                                activePowers[_DebuffableModifiers[statKey][i].ParentPowerID]--;
                            }

                            _DebuffableModifiers[statKey].RemoveAt(i);
                        }
                    }
                }
            }
        }
    }
}
