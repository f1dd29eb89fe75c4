/*
 * Decides on each tick whether a behavior-tree branch may run, by testing either the game clock or
 * a value stored in the Context against a constant or against another Context field. Tick picks
 * the check from Options[ConditionOption] and runs CheckTime or CheckContextField. On a pass it
 * ticks the child through behaviorTree, or returns Success if there is no child; otherwise it
 * returns Failure. Both checks share the cached _floatValue parsed from StrValue, and they send
 * ordering operators through CompareFloatValues or CompareStringValues. Serialize and Deserialize
 * write and read the same eight XML attributes, so a node can be saved and rebuilt.
 */
using System;
using UnityEngine;
using BrareLix.Model;
using BrareLix.Controller;
using System.Xml;

namespace BrareLix.BehaviorTree
{
	[System.Serializable]
    public class Condition : Decorator
    {
		public const string OPT_NONE = "None";
		public const string OPT_TIME = "Time";
		public const string OPT_CONTEXT_FIELD = "ContextField";

		public const string CMP_AS_STRING = "String";
		public const string CMP_AS_FLOAT = "Float";
		public const string CMP_AS_REF = "Reference";

		/// <summary>
		/// ConditionOption indexes this array, so 0 means no check, 1 the clock and 2 a Context
		/// field; a value outside 0..2 makes Tick throw IndexOutOfRangeException.
		/// </summary>
		public string[] Options = new string[]{OPT_NONE, OPT_TIME, OPT_CONTEXT_FIELD};

		/// <summary>
		/// CompareAs indexes this array: 0 compares as text, 1 as numbers, 2 as a reference.
		/// </summary>
		public string[] ComparisonOptions = new string[]{CMP_AS_STRING, CMP_AS_FLOAT, CMP_AS_REF};

		[SerializeField]
		public int ConditionOption;

		[SerializeField]
		public ComparisonOperator Comparison = ComparisonOperator.Equals;

		/// <summary>
		/// Key of the left-hand Context value; when IsStringField1 is set, the value is read as
		/// text and parsed to float for numeric comparisons.
		/// </summary>
		[SerializeField]
		public string FieldName1;
		[SerializeField]
		public bool IsStringField1;

		/// <summary>
		/// Key of the right-hand Context value for the Field operators; IsStringField2 plays the
		/// same role as IsStringField1.
		/// </summary>
		[SerializeField]
		public string FieldName2;
		[SerializeField]
		public bool IsStringField2;

		/// <summary>
		/// Constant right-hand operand kept as text; numeric checks parse it into _floatValue.
		/// </summary>
		[SerializeField]
		public string StrValue;
		[SerializeField]
		public int CompareAs;

		/// <summary>
		/// NaN means not parsed yet; the first numeric check fills it from StrValue, and later
		/// ticks reuse it without reading StrValue again.
		/// </summary>
		private float _floatValue = float.NaN;

		public Condition()
        { }

        /// <summary>
        /// Compares Time.time, the seconds since the game started, with _floatValue or a Context
        /// field; Tick parses _floatValue before calling this. Example: with StrValue "30" and
        /// GreaterThan, the check fails at t = 12.5 and passes at t = 31.
        /// </summary>
        private bool CheckTime (GameObject agent, Context context)
        {
            float t = Time.time;

            switch (Comparison)
            {
                case ComparisonOperator.LowerThan:

                    return t < _floatValue;

                case ComparisonOperator.GreaterThan:

                    return t > _floatValue;

                case ComparisonOperator.Equals:

                    return t == _floatValue;

                case ComparisonOperator.LowerThanOrEqual:

                    return t <= _floatValue;

                case ComparisonOperator.GreaterThanOrEqual:

                    return t >= _floatValue;

                case ComparisonOperator.Exists:
					return !Single.IsNaN(t);

                case ComparisonOperator.NotExists:
					return Single.IsNaN(t);

                case ComparisonOperator.LowerThanField:
				case ComparisonOperator.GreaterThanField:
				case ComparisonOperator.EqualsToField:
				case ComparisonOperator.LowerThanOrEqualToField:
				case ComparisonOperator.GreaterThanOrEqualToField:
					// A missing FieldName2 fails before the value is read; a text field goes
					// through float.Parse, which throws FormatException on non-numeric text.
					if(IsStringField2)
						return context.ContainsKey(FieldName2) && CompareFloatValues(Comparison, t, float.Parse(context.GetString(FieldName2)));
					return context.ContainsKey(FieldName2) && CompareFloatValues(Comparison, t, context.GetFloat(FieldName2));
                default:

                    return false;
            }
        }

		/// <summary>
		/// Maps the constant and the Field form of each operator to the same float test, so callers
		/// need not translate one to the other; Exists, NotExists and other values give false.
		/// </summary>
		private bool CompareFloatValues(ComparisonOperator Comparison, float num1, float num2)
        {
            switch (Comparison)
            {
                case ComparisonOperator.LowerThan:
                case ComparisonOperator.LowerThanField:

                    return num1 < num2;

                case ComparisonOperator.GreaterThan:
				case ComparisonOperator.GreaterThanField:

                    return num1 > num2;

				case ComparisonOperator.Equals:
				case ComparisonOperator.EqualsToField:
                    return num1 == num2;

				case ComparisonOperator.LowerThanOrEqual:
				case ComparisonOperator.LowerThanOrEqualToField:
                    return num1 <= num2;

				case ComparisonOperator.GreaterThanOrEqual:
				case ComparisonOperator.GreaterThanOrEqualToField:
                    return num1 >= num2;

                default:

                    return false;
            }
        }
		
		/// <summary>
		/// Orders text with String.CompareTo, which follows the current culture's rules; for
		/// example "apple" against "banana" gives a negative result, so LowerThan passes. The
		/// operator mapping matches CompareFloatValues.
		/// </summary>
		private bool CompareStringValues(ComparisonOperator Comparison, string text1, string text2)
		{
			switch (Comparison)
			{
			case ComparisonOperator.LowerThan:
			case ComparisonOperator.LowerThanField:
				
				return text1.CompareTo(text2) < 0;
				
			case ComparisonOperator.GreaterThan:
			case ComparisonOperator.GreaterThanField:
				
				return text1.CompareTo(text2) > 0;
				
			case ComparisonOperator.Equals:
			case ComparisonOperator.EqualsToField:
				return text1.CompareTo(text2) == 0;
				
			case ComparisonOperator.LowerThanOrEqual:
			case ComparisonOperator.LowerThanOrEqualToField:
				return text1.CompareTo(text2) <= 0;
				
			case ComparisonOperator.GreaterThanOrEqual:
			case ComparisonOperator.GreaterThanOrEqualToField:
				return text1.CompareTo(text2) >= 0;
				
			default:
				
				return false;
			}
		}
		
		/// <summary>
		/// Tests the Context value under FieldName1 against StrValue or the value under FieldName2,
		/// with numeric or text handling chosen by ComparisonOptions[CompareAs]. Each path checks
		/// ContainsKey before reading, so a missing key gives false, except under NotExists, which
		/// gives true.
		/// </summary>
		private bool CheckContextField (GameObject agent, Context context)
        {
			if(ComparisonOptions[CompareAs] == CMP_AS_REF)
			{
				switch (Comparison)
	            {
					case ComparisonOperator.Exists:
					break;

					case ComparisonOperator.NotExists:
					break;
				}
			}
			else
			{
				switch (Comparison)
				{
	                case ComparisonOperator.LowerThan:
					case ComparisonOperator.GreaterThan:
					case ComparisonOperator.LowerThanOrEqual:
					case ComparisonOperator.GreaterThanOrEqual:
						// Number mode parses StrValue into _floatValue on first use, then compares
						// the field, which is itself parsed from text when IsStringField1 is set.
						// Example: StrValue "5", field holding 3, LowerThan gives true.
						if(ComparisonOptions[CompareAs] == CMP_AS_FLOAT)
						{
							if(ComparisonOptions[CompareAs] == CMP_AS_FLOAT && Single.IsNaN(_floatValue))
							{
								_floatValue = float.Parse(StrValue);
							}

							if(IsStringField1)
								return context.ContainsKey(FieldName1) && CompareFloatValues(Comparison, float.Parse(context.GetString(FieldName1)), _floatValue);
							return context.ContainsKey(FieldName1) && CompareFloatValues(Comparison, context.GetFloat(FieldName1), _floatValue);
						}
						else if(ComparisonOptions[CompareAs] == CMP_AS_STRING)
			            {
							return context.ContainsKey(FieldName1) && CompareStringValues(Comparison, context.GetString (FieldName1), StrValue);
						}
					break;

					case ComparisonOperator.LowerThanField:
					case ComparisonOperator.GreaterThanField:
					case ComparisonOperator.LowerThanOrEqualToField:
					case ComparisonOperator.GreaterThanOrEqualToField:
						if(ComparisonOptions[CompareAs] == CMP_AS_FLOAT)
						{
							// Both keys must exist before either is read; each side is then turned
							// into a float on its own, according to its own IsStringField flag.
							if(!context.ContainsKey(FieldName1) || !context.ContainsKey(FieldName2))
							{
								return false;
							}
							
							float value1 = IsStringField1 ? float.Parse(context.GetString(FieldName1)) : context.GetFloat(FieldName1);
							float value2 = IsStringField2 ? float.Parse(context.GetString(FieldName2)) : context.GetFloat(FieldName2);
							
							return CompareFloatValues(Comparison, value1, value2);
						}
						else if(ComparisonOptions[CompareAs] == CMP_AS_STRING)
						{
							return context.ContainsKey(FieldName1) && context.ContainsKey(FieldName2) && CompareStringValues(Comparison, context.GetString (FieldName1), context.GetString (FieldName2));
						}
					break;
					
					// Exists and NotExists look only at whether the key is present and ignore
					// CompareAs and StrValue.
					case ComparisonOperator.Exists:
						return context.ContainsKey(FieldName1);
	                
					case ComparisonOperator.NotExists:
						return !context.ContainsKey(FieldName1);
					
					case ComparisonOperator.Equals:
						// Equals against the constant follows the same steps as the ordering
						// operators above; in text mode it passes when CompareTo returns zero.
						if(ComparisonOptions[CompareAs] == CMP_AS_FLOAT)
						{
							if(ComparisonOptions[CompareAs] == CMP_AS_FLOAT && Single.IsNaN(_floatValue))
							{
								_floatValue = float.Parse(StrValue);
							}
							
							if(IsStringField1)
								return context.ContainsKey(FieldName1) && CompareFloatValues(Comparison, float.Parse(context.GetString(FieldName1)), _floatValue);
							return context.ContainsKey(FieldName1) && CompareFloatValues(Comparison, context.GetFloat(FieldName1), _floatValue);
						}
						else if(ComparisonOptions[CompareAs] == CMP_AS_STRING)
						{
							return context.ContainsKey(FieldName1) && CompareStringValues(Comparison, context.GetString (FieldName1), StrValue);
						}
						break;
					
					case ComparisonOperator.EqualsToField:
						if(ComparisonOptions[CompareAs] == CMP_AS_FLOAT)
						{
							if(!context.ContainsKey(FieldName1) || !context.ContainsKey(FieldName2))
							{
								return false;
							}
							
							float value1 = IsStringField1 ? float.Parse(context.GetString(FieldName1)) : context.GetFloat(FieldName1);
							float value2 = IsStringField2 ? float.Parse(context.GetString(FieldName2)) : context.GetFloat(FieldName2);
							
							return CompareFloatValues(Comparison, value1, value2);
						}
						else if(ComparisonOptions[CompareAs] == CMP_AS_STRING)
						{
							// Text equality of two fields uses the == operator, an ordinal
							// comparison, while Equals against StrValue goes through culture-aware
							// CompareTo.
							return context.ContainsKey(FieldName1) && context.ContainsKey(FieldName2) && context.GetString(FieldName1) == context.GetString (FieldName2);
						}
						break;
					
					default:
						return false;
				}
			}
			
			// Reached when no branch above returned a result.
			return false;
        }

        public override Status Tick(GameObject agent, Context context)
        {
			// Starts true, so OPT_NONE lets the child run with no test at all.
			bool condition = true;
			switch(Options[ConditionOption])
			{
			case OPT_TIME:
				if(Single.IsNaN(_floatValue) && !string.IsNullOrEmpty(StrValue))
				{
					// float.Parse throws FormatException if StrValue is not a number.
					_floatValue = float.Parse(StrValue);
				}
				condition = CheckTime (agent, context);
				break;
				
			case OPT_CONTEXT_FIELD:
				condition = CheckContextField (agent, context);
				break;
			}
			
			if(condition)
			{
				Status BTStatus = Status.Success;

				// After a pass, a node with no child counts as Success; otherwise the child's own
				// status is returned unchanged.
				if (HasChild)
				{
					BTStatus = behaviorTree.Tick(Child, agent, context);
				}
				
				return BTStatus;
			}
			
            return Status.Failure;
        }
		
		/// <summary>
		/// Comparison is stored as its enum number, so the saved meaning depends on the order of
		/// ComparisonOperator; booleans are stored as bool.TrueString or bool.FalseString.
		/// </summary>
		public void Serialize(ref XmlElement el)
		{
			el.SetAttribute("ConditionOption", ConditionOption.ToString());
			el.SetAttribute("Comparison", ((int)Comparison).ToString());
			el.SetAttribute("StrValue", StrValue);
			el.SetAttribute("FieldName1", FieldName1);
			el.SetAttribute("IsStringField1", (IsStringField1) ? bool.TrueString : bool.FalseString);
			el.SetAttribute("FieldName2", FieldName2);
			el.SetAttribute("IsStringField2", (IsStringField2) ? bool.TrueString : bool.FalseString);
			el.SetAttribute("CompareAs", CompareAs.ToString());
		}

		public void Deserialize(XmlElement el)
		{
			// Every attribute must be present and well formed: GetAttribute returns an empty
			// string for a missing one, and int.Parse or bool.Parse then throw.
			ConditionOption = int.Parse(el.GetAttribute("ConditionOption"));
			
			FieldName1 = el.GetAttribute("FieldName1");
			FieldName2 = el.GetAttribute("FieldName2");

			Comparison = (ComparisonOperator)int.Parse(el.GetAttribute("Comparison"));
			StrValue = el.GetAttribute("StrValue");
			
			IsStringField1 = bool.Parse(el.GetAttribute("IsStringField1"));
			IsStringField2 = bool.Parse(el.GetAttribute("IsStringField2"));

			CompareAs = int.Parse(el.GetAttribute("CompareAs"));
		}
    }
}
