/*
 * Class attributes that describe a graph state. InputValueAttribute names a context key and its
 * expected type, RuntimeValueAttribute gives a runtime reference key and name, and OutputValue
 * gives an int output code with its meaning. AllowMultiple lets one state class carry several of
 * each.
 */
using System;
using UnityEngine;

namespace BrareLix.FSM
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RuntimeValueAttribute : Attribute
	{
		public string key;
		public string name;

		public RuntimeValueAttribute(string inputKey, string inputName)
		{
			key = inputKey;
			name = inputName;
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class InputValueAttribute : Attribute
	{
		public string key;
		public Type type;

		public InputValueAttribute(string inputKey, Type inputType)
		{
			key = inputKey;
			type = inputType;
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class OutputValue : Attribute
	{
		public int key;
		public string meaning;

		public OutputValue(int inputKey, string inputType)
		{
			key = inputKey;
			meaning = inputType;
		}
	}
}
