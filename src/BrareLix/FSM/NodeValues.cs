/*
 * Serializable data carried by graph nodes and edges. A node names its state type and lists its
 * parameters and runtime references as named, typed Values, and an edge holds a Condition that
 * tests an input against a stored constant. HandledValues keeps one slot per supported type, and a
 * _type field chooses which slot is read. Condition.IsVerified picks that slot, then Compare
 * applies the operator.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrareLix.FSM
{
	[Serializable]
	public class HandledValues
	{
		public int intValue;
		public float floatValue;
		public bool boolValue;
		public string stringValue;

		public override string ToString()
		{
			return "{" + intValue + " | " + floatValue + " | " + boolValue + " | " + stringValue + "}";
		}
	}

	[Serializable]
	public class Condition
	{
		public handledType _type;
		public ComparisonOperator _operator;
		public HandledValues _value;

		/// <summary>
		/// A null input fails every operator except IsNull, and an operator not covered by the
		/// switch gives false.
		/// </summary>
		private bool Compare<T> (T pInputValue, T pTransformedValue) where T : IComparable
		{
			if (pInputValue == null && _operator != ComparisonOperator.IsNull)
				return false;

            bool result = false;

            switch (_operator) {
			case ComparisonOperator.Equals:
				result = pInputValue.CompareTo (pTransformedValue) == 0;
				break;

			case ComparisonOperator.LowerThan:
				result = pInputValue.CompareTo (pTransformedValue) < 0;
				break;

			case ComparisonOperator.GreaterThan:
				result = pInputValue.CompareTo (pTransformedValue) > 0;
				break;

            case ComparisonOperator.LowerThanOrEqual:
                result = pInputValue.CompareTo(pTransformedValue) <= 0;
                break;

            case ComparisonOperator.GreaterThanOrEqual:
                result = pInputValue.CompareTo(pTransformedValue) >= 0;
                break;

            case ComparisonOperator.IsNull:
				result = pInputValue == null;
				break;
			}
			return result;
		}

		/// <summary>
		/// To use for non comparable types
		/// </summary>
		/// <param name="pInputValue">Input value.</param>
		/// <param name="pTransformedValue">Transformed value.</param>
		private bool Compare (object pInputValue, object pTransformedValue)
		{
            bool result = false;

            switch (_operator) {
			case ComparisonOperator.Equals:
				result = pInputValue == pTransformedValue;
				break;

			case ComparisonOperator.IsNull:
				result = pInputValue == null;
				break;
			}
			return result;
		}

		/// <summary>
		/// For an input that is not IComparable, only IsNull can succeed; every other operator
		/// returns false.
		/// </summary>
		public bool IsVerified (object pInputValue)
		{
			switch (_operator) {
			case ComparisonOperator.IsNull:
				return pInputValue == null;
			}
			return false;
		}

		/// <summary>
		/// Reads the slot of _value chosen by _type, so T is inferred as IComparable and the
		/// constant is boxed. A built-in CompareTo throws ArgumentException when the boxed constant
		/// has another type, such as a float input against an Int condition, and the catch turns
		/// that into a warning and false.
		/// </summary>
		public bool IsVerified (IComparable pInputValue)
		{
			try {
				switch (_type) {
				case handledType.Int:
					return Compare (pInputValue, _value.intValue);
				case handledType.Float:
					return Compare (pInputValue, _value.floatValue);
				case handledType.Bool:
					return Compare (pInputValue, _value.boolValue);
				case handledType.String:
					return Compare (pInputValue, _value.stringValue);
				}
			} catch (Exception e) {
				Debug.LogWarningFormat ("{0}", e.Message);
				return false;
			}
			return false;
		}
	}

	[Serializable]
	public class EdgeValues
	{
		public Condition Condition;

		/// <summary>
		/// The int is boxed and takes the IComparable overload. For example, 2 against an Equals
		/// condition with intValue 2 passes.
		/// </summary>
		public bool IsVerified (int pValueToCheck)
		{
			return Condition.IsVerified (pValueToCheck);
		}
	}

	[Serializable]
	public class NodeValues
	{
		public bool ShowAdvancement;
		public bool ShowCancelButton;

		/// <summary>
		/// A type name; BoomizGraphRunner resolves it with Type.GetType to build the node's state.
		/// </summary>
		public string StateType;

		public List<Value> Parameters;
		/// <summary>
		/// In each entry, _value.stringValue selects the scene object and _name is the context key
		/// it is stored under.
		/// </summary>
		public List<Value> RuntimeReferences;
	}

	[Serializable]
	public class Value
	{
		public string _name;
		public handledType _type;
		public HandledValues _value;
	}
}
