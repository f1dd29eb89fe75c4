/*
 * Holds the data-driven settings for a power: cost, cooldown, how it is activated and targeted,
 * its auto-cast rules, and the modifiers for each level. These are plain serializable classes.
 * Only ObjectTargetSettings has logic, which filters targets by unit id and by owner.
 */
using System.Collections.Generic;

namespace BrareLix.Model
{
    using System;
    using UnityEngine;

    [Serializable]
    public class PowerDefinition : FightEntityDefinition
    {
        public bool IsBonus;

        public float Cooldown;
        public float EnergyCost;
        public FightSide Context;

        public PowerActivation Activation;
        public PowerTargetingSystem TargetingSystem;

        public AreaTargetSettings AreaSettings;

        public ObjectTargetSettings ObjectTargetSettings;

        public List<PowerConditions> PassiveConditions;

        public List<PowerEvents> AutoCastEvents;

        /// <summary>
        /// One entry per level. PlayerPower reads the entry at index level-1, so entries must be in
        /// level order.
        /// </summary>
        public List<ModifierPerLevel> ModifierPerLevel;

        public int ActivationLimit;

        /// <summary>
        /// Sets the inherited entity type so a power definition always reports itself as a Power.
        /// </summary>
        public PowerDefinition()
        {
            this.Type = FightEntityType.Power;
        }

        public override string ToString()
        {
            return "[" + id + "] " + this.Activation + " | " + this.TargetingSystem + " | " + this.Cooldown + " | ";
        }
    }

    [Serializable]
    public class AreaTargetSettings
    {
        public AreaShape Shape;
        public float Radius;
        public Quad Quad;
        public float Angle;
    }

    [Serializable]
    public class Quad
    {
        public int width;
        public int height;
    }

    [Serializable]
    public class ObjectTargetSettings
    {
        public List<string> TargetabledUnitIds;

        public TargetedUnitBelonging TargetedUnitBelonging;

        /// <summary>
        /// A null or empty id list places no limit, so every unit id passes.
        /// </summary>
        public bool IsUnitIdTargetable(string pUnitId)
        {
            if (this.TargetabledUnitIds == null) return true;
            if (this.TargetabledUnitIds.Count == 0) return true;

            return this.TargetabledUnitIds.Contains(pUnitId);
        }

        /// <summary>
        /// TargetedUnitBelonging is a flag set. The local player's units need the mine bit and
        /// other units need the opponents bit, so mine|opponents lets both through.
        /// </summary>
        public bool IsUnitOwnerTargetable(bool pIsUnitOwnerLocalPlayer)
        {
            return pIsUnitOwnerLocalPlayer && (TargetedUnitBelonging & TargetedUnitBelonging.mine) != 0
                    || !pIsUnitOwnerLocalPlayer && (TargetedUnitBelonging & TargetedUnitBelonging.opponents) != 0;
        }

        /// <summary>
        /// Joins the ids with commas and drops the last comma; returns an empty string when there
        /// are no ids.
        /// </summary>
        public override string ToString()
        {
            string s = string.Empty;
            if (this.TargetabledUnitIds == null || this.TargetabledUnitIds.Count == 0) return s;
            foreach (string sTarget in this.TargetabledUnitIds)
            {
                s = s + sTarget + ",";
            }
            return s.Substring(0, s.Length - 1);
        }
    }

    [Serializable]
    public class ModifierPerLevel
    {
        public int level;
        public List<ModifierDefinition> modifiers;
    }

    [Serializable]
    public class PowerConditions
    {
        public PowerPassiveCastCondition ConditionType;
        public PowerOperator Operation;
        public float Value;
    }

    [Serializable]
    public class PowerEvents
    {
        [global::UnityMask]
        public PowerEventType subscribingEvents;
    }
}
