/*
 * Gates a behavior-tree branch on fight state kept in the Context: a timer value, the fight type,
 * whether selections or a composition exist, whether the selected target still has hitpoints, or
 * whether an opponent's list holds a name. Tick chooses the test from ConditionOption. The timer
 * options go through CheckTime, which compares the Context float under FieldName1 with NumValue or
 * with a second field via CompareFloatValues. On a pass the child is ticked, or Success is
 * returned if there is none; otherwise the result is Failure. Serialize and Deserialize mirror
 * each other over seven XML attributes.
 */
using UnityEngine;
using BrareLix.Model;
using BrareLix.Controller;
using System.Xml;
using System.Collections.Generic;
using System;

namespace BrareLix.BehaviorTree
{
	[System.Serializable]
	public class BoomizCondition : Decorator {
		[SerializeField]
		public ConditionOptions ConditionOption;
		
		[SerializeField]
		public FightActorComparisonOperator Comparison = FightActorComparisonOperator.Equals;
		
		[SerializeField]
		public string FieldName1;
		
		[SerializeField]
		public string FieldName2;
		[SerializeField]
		public bool IsStringField2;
		
		[SerializeField]
		public string StrValue;
		/// <summary>
		/// Numeric operand for the timer checks; the yes/no checks also use it as an index into
		/// StringArray.
		/// </summary>
		[SerializeField]
		public float NumValue;
		
		/// <summary>
		/// Index 0 expects the tested fact to be true, index 1 expects it to be false.
		/// </summary>
		public string[] StringArray = { bool.TrueString, bool.FalseString };
		
		public BoomizCondition()
		{ }

		/// <summary>
		/// Wraps Convert.ChangeType so that a failed conversion returns false with a null result
		/// instead of throwing.
		/// </summary>
		private bool TryConvertValue(object fieldValue, Type pExpectedType, out object pValue)
		{
			try
			{
				pValue = Convert.ChangeType(fieldValue, pExpectedType);
				return true;
			}
			catch
			{
				pValue = null;
				return false;
			}
		}

		private bool CompareFloatValues(FightActorComparisonOperator Comparison, float num1, float num2) {
			switch (Comparison) {
			case FightActorComparisonOperator.LowerThan:
			case FightActorComparisonOperator.LowerThanField:
				
				return num1 < num2;
				
			case FightActorComparisonOperator.GreaterThan:
			case FightActorComparisonOperator.GreaterThanField:
				
				return num1 > num2;
				
			case FightActorComparisonOperator.Equals:
			case FightActorComparisonOperator.EqualsToField:
				return num1 == num2;
				
			case FightActorComparisonOperator.LowerThanOrEqual:
			case FightActorComparisonOperator.LowerThanOrEqualToField:
				return num1 <= num2;
				
			case FightActorComparisonOperator.GreaterThanOrEqual:
			case FightActorComparisonOperator.GreaterThanOrEqualToField:
				return num1 >= num2;
				
			default:
				
				return false;
			}
		}

		/// <summary>
		/// Reads the timer from the Context under FieldName1 instead of the game clock; Tick calls
		/// this only once that key exists and holds a number.
		/// </summary>
		private bool CheckTime(GameObject agent, Context context)
		{
			float t = context.GetFloat(FieldName1);
			
			// A NaN NumValue is filled from StrValue, so the operand can be given either way.
			// Example: NumValue 60, timer 45, LowerThan gives true.
			if (Single.IsNaN(NumValue))
			{
				NumValue = float.Parse(StrValue);
			}
			
			switch (Comparison)
			{
			case FightActorComparisonOperator.LowerThan:
				
				return t < NumValue;
				
			case FightActorComparisonOperator.GreaterThan:
				
				return t > NumValue;
				
			case FightActorComparisonOperator.Equals:
				
				return t == NumValue;
				
			case FightActorComparisonOperator.LowerThanOrEqual:
				
				return t <= NumValue;
				
			case FightActorComparisonOperator.GreaterThanOrEqual:
				
				return t >= NumValue;
				
			case FightActorComparisonOperator.Exists:
				return !Single.IsNaN(t);
				
			case FightActorComparisonOperator.NotExists:
				return Single.IsNaN(t);
				
			case FightActorComparisonOperator.LowerThanField:
			case FightActorComparisonOperator.GreaterThanField:
			case FightActorComparisonOperator.EqualsToField:
			case FightActorComparisonOperator.LowerThanOrEqualToField:
			case FightActorComparisonOperator.GreaterThanOrEqualToField:
				// The Field operators compare the timer with FieldName2, parsing it from text when
				// IsStringField2 is set; a missing key fails.
				if(IsStringField2)
					return context.ContainsKey(FieldName2) && CompareFloatValues(Comparison, t, float.Parse(context.GetString(FieldName2)));
				return context.ContainsKey(FieldName2) && CompareFloatValues(Comparison, t, context.GetFloat(FieldName2));
			default:
				
				return false;
			}
		}
		
		public override Status Tick(GameObject agent, Context context)
		{
			// Starts false, so an option with no case fails after the warning is logged.
			bool condition = false;
			switch(ConditionOption)
			{
			case ConditionOptions.FightTime:
				if(context.ContainsKey(FieldName1)  && !Single.IsNaN(context.GetFloat(FieldName1)))
				{
					condition = CheckTime (agent, context);
				}
				else 
				{
					condition = Comparison == FightActorComparisonOperator.NotExists;
				}
				break;
				
			case ConditionOptions.FightTimeLeftBeforeEnd:
				if(context.ContainsKey(FieldName1) && !Single.IsNaN(context.GetFloat(FieldName1)))
				{
					condition = CheckTime (agent, context);
				}
				else 
				{
					condition = Comparison == FightActorComparisonOperator.NotExists;
				}
				break;

			case ConditionOptions.FightType:
				condition = context.ContainsKey(FieldName1) && context.GetString(FieldName1) == StrValue;
				break;

			case ConditionOptions.IsBoomizSelected:
				condition = context.ContainsKey(FieldName1);
				// Matches whether the key is present against the expected answer. Example:
				// NumValue 1 selects FalseString, so the check passes only when FieldName1 is
				// absent; NumValue 0 passes only when it is present.
				condition = condition == (bool.Parse(StringArray[(int)NumValue])) ? true : false;
				break;

			case ConditionOptions.IsTargetSelected:
				condition = context.ContainsKey(FieldName1);
				condition = condition == (bool.Parse(StringArray[(int)NumValue])) ? true : false;
				break;

			case ConditionOptions.IsPowerSelected:
				condition = context.ContainsKey(FieldName1);
				condition = condition == (bool.Parse(StringArray[(int)NumValue])) ? true : false;
				break;

			case ConditionOptions.IsTargetAlive:
				// Needs FieldName1 and a BTAIPlayer under IA_PLAYER_REF whose SelectedTarget
				// exists and has hitpoint above zero; the result is then matched against
				// StringArray as above.
				condition  = context.ContainsKey(FieldName1) && ((context.Get("IA_PLAYER_REF") as BTAIPlayer).SelectedTarget != null) && ((context.Get("IA_PLAYER_REF") as BTAIPlayer).SelectedTarget.GetCurrentStat("hitpoint") > 0.0f);
				condition = condition == (bool.Parse(StringArray[(int)NumValue])) ? true : false;
				break;

			case ConditionOptions.HasBoomizComposition:
				// The value under FieldName1 is read as a List of MissileDefinition and counts
				// only when it is not empty.
				condition = context.ContainsKey(FieldName1) && (context.Get(FieldName1) != null) && ((context.Get(FieldName1) as List<MissileDefinition>).Count > 0);
				condition = condition == (bool.Parse(StringArray[(int)NumValue])) ? true : false;
				break;

			case ConditionOptions.OpponentHasBoomiz:
				// Passes when the list of names under FieldName1 holds exactly StrValue; no yes/no
				// matching applies here.
				condition = context.ContainsKey(FieldName1) && (context.Get(FieldName1) != null) && ((context.Get(FieldName1) as List<String>).Contains(StrValue));
				break;

			case ConditionOptions.OpponentHasBuilding:
				condition = context.ContainsKey(FieldName1) && (context.Get(FieldName1) != null) && ((context.Get(FieldName1) as List<String>).Contains(StrValue));
				break;

			case ConditionOptions.CustomFieldExists:
				condition = context.ContainsKey(FieldName1);
				break;

			default:
				Debug.LogWarning("No condition check for condition : " + ConditionOption);
				break;
			}
			
			if(condition)
			{
				Status BTStatus = Status.Success;
				
				if (HasChild)
				{
					BTStatus = behaviorTree.Tick(Child, agent, context);
				}
				
				return BTStatus;
			}
			
			return Status.Failure;
		}
		
		public void Serialize(ref XmlElement el)
		{
			// NumValue is written and read back with the invariant culture's number format, so a
			// tree saved on one device reads the same on a device with another culture.
			el.SetAttribute("ConditionOption", ((int)ConditionOption).ToString());
			el.SetAttribute("FieldName1", FieldName1);
			el.SetAttribute("Comparison", ((int)Comparison).ToString());
			el.SetAttribute("NumValue", NumValue.ToString(System.Globalization.CultureInfo.InvariantCulture));
			el.SetAttribute("StrValue", StrValue);
			el.SetAttribute("FieldName2", FieldName2);
			el.SetAttribute("IsStringField2", (IsStringField2) ? bool.TrueString : bool.FalseString);
		}
		
		public void Deserialize(XmlElement el)
		{
			ConditionOption = (ConditionOptions)int.Parse(el.GetAttribute("ConditionOption"));
			FieldName1 = el.GetAttribute("FieldName1");
			
			Comparison = (FightActorComparisonOperator)int.Parse(el.GetAttribute("Comparison"));
			NumValue = float.Parse(el.GetAttribute("NumValue"), System.Globalization.CultureInfo.InvariantCulture);
			StrValue = el.GetAttribute("StrValue");
			
			FieldName2 = el.GetAttribute("FieldName2");
			IsStringField2 = bool.Parse(el.GetAttribute("IsStringField2"));
		}
	}
}
