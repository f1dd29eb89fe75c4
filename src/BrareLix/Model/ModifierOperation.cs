using System;
using System.Linq;
using System.Collections.Generic;

namespace BrareLix.Model
{
    #if UNITY_EDITOR
	using UnityEditor;
	#endif

	[Serializable]
    public class ModifierOperation
    {

        public string StatName;     // can be the resource of a tower for example
        public Operand Operand;     // '+', '-', '='
        public float Value;          // value applied depending on the operand
        public bool IsPercent;      // this case will be a percent value

		public static Dictionary<char, string> OperandList = new Dictionary<char, string>()
		{
			{'+', "Add"},
			{'-', "Sub"},
			{'=', "Equals"},
			{'*', "Mult"}
		};


		public override string ToString()
		{
			return StatName + " " + OperandList.FirstOrDefault(obj => obj.Value == Operand.ToString()).Key + " " + Value + (IsPercent ? "%" : string.Empty);
		}
    }
}
