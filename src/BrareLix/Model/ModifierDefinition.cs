/*
 * Holds the serializable settings of one modifier: what it targets, how long it lasts, how its
 * factor is applied over time, up to two operations and invocation info. The copy constructor
 * builds a copy, the Is properties test the application policy, and ToString formats a summary by
 * category.
 */
using System;
using System.Collections.Generic;
using BrareLix.Controller;
using UnityEngine;


namespace BrareLix.Model {
    [Serializable]
	public class ModifierDefinition {
		public ModifierCategory Category;
		public ModifierType Type;
		public TargetType AppliesOn;
		public TargetedUnitBelonging AppliesBelonging;
		public List<string> SpecialEffects;
		public float Duration; //in seconds

		public ApplicationPolicy ApplicationRule; //how apply the Factor (OverTime,Instant,Rate) eg. VitalityIncrease: OverTime;
		public float ApplicationRuleTime;// *** -1 means APPLY TO INF ***  For OverTime eg. 10 means apply factor until 10 seconds; FOR ineRate eg. 10 means 1 TICK every 10 seconds but don't remove the modifier;
		
		public ModifierOperation Buff;
		public ModifierOperation Buff2;

		public InvocationInfo InvocationInfo;

		public ModifierDefinition() {}

		/// <summary>
		/// Copies every field from pMod. SpecialEffects gets a new list, so adding or removing
		/// entries on the copy leaves pMod's list untouched, and a null list stays null.
		/// </summary>
		public ModifierDefinition(ModifierDefinition pMod) {
			Category = pMod.Category;
			Type = pMod.Type;
			AppliesOn = pMod.AppliesOn;
			AppliesBelonging = pMod.AppliesBelonging;

			ApplicationRule = pMod.ApplicationRule;
			ApplicationRuleTime = pMod.ApplicationRuleTime;
			Duration = pMod.Duration;		
			SpecialEffects = pMod.SpecialEffects != null ? new List<string>(pMod.SpecialEffects) : null;

			Buff = pMod.Buff;
			Buff2 = pMod.Buff2;
			InvocationInfo = pMod.InvocationInfo; 
		}

		/// <summary>
		/// Exactly one of IsOverTime, IsTickRate and IsInstant is true when ApplicationRule holds
		/// one of those three policies.
		/// </summary>
		public bool IsOverTime {
			get {
				return ApplicationRule == ApplicationPolicy.OverTime;
			}
		}
		
		public bool IsTickRate {
			get {
				return ApplicationRule == ApplicationPolicy.TickRate;
			}
		}
		
		public bool IsInstant {
			get {
				return ApplicationRule == ApplicationPolicy.Instant;
			}
		}

		/// <summary>
		/// Only the Buff category prints operation details. For example, Value 10 with IsPercent
		/// set and Duration 5 ends with "10% For 5(s)". The other categories print just Type.
		/// </summary>
		public override string ToString() {
			switch (Category) {
			case ModifierCategory.Buff:
				return "Buff Definition = " + Buff.StatName + " " + Buff.Operand + " " + Buff.Value + (Buff.IsPercent ? "%" : string.Empty) + " For " + Duration + "(s)";
			case ModifierCategory.Debuff:
				return "Debuff Definition = " + Type;
			case ModifierCategory.Invocation:
				return "Invocation Definition = " + Type;
			default:
				return "Generic Buff Definition = " + Type;
			}
		}

	}
}
