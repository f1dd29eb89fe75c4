/*
 * A string-keyed blackboard that graph states read and write, split into separate maps for
 * strings, floats, ints and everything else. The Set overloads route by the argument's static
 * type: string, float and int each go to their own map, and any other type, including bool, double
 * or an enum value, falls to the generic map through Set<T>. The Get methods throw
 * MissingMemberException on a missing key, and the TryGet methods return false without touching
 * the ref argument.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrareLix.FSM
{
	[Serializable]
	public class FSMContext
	{
		Dictionary<string, object> context = new Dictionary<string, object>();
		Dictionary<string, float> contextFloat = new Dictionary<string, float>();
		Dictionary<string, int> contextInt = new Dictionary<string, int>();
		Dictionary<string, string> contextString = new Dictionary<string, string>();

		public Dictionary<string, object> AllGenerics { get { return context; } }

		public Dictionary<string, float> AllFloats { get { return contextFloat; } }

		public Dictionary<string, int> AllInts { get { return contextInt; } }

		/// <summary>
		/// Enums share the int map, so an enum value must be stored as an int to be found by
		/// GetEnum.
		/// </summary>
		public Dictionary<string, int> AllEnum { get { return AllInts; } }

		public Dictionary<string, string> AllStrings { get { return contextString; } }

		public bool ContainsKey(string key)
		{
			// A key may sit in several maps at once, since each Set only writes its own map.
			return context.ContainsKey(key) || contextFloat.ContainsKey(key) || contextInt.ContainsKey(key) || contextString.ContainsKey(key);
		}

		public object Get(string key)
		{
			if (!context.ContainsKey(key))
				throw new System.MissingMemberException(string.Format("Key {0} not found in the current context", key));

			return context[key];
		}

		public int GetInt(string key)
		{
			if (!contextInt.ContainsKey(key))
				throw new System.MissingMemberException(string.Format("Key {0} not found in the current context", key));

			return contextInt[key];
		}


		/// <summary>
		/// Returns the stored int widened to float; callers cast it back to their enum type.
		/// </summary>
		public float GetEnum(string key)
		{
			if (!contextInt.ContainsKey(key))
				throw new System.MissingMemberException(string.Format("Key {0} not found in the current context", key));

			return contextInt[key];
		}

		public float GetFloat(string key)
		{
			if (!contextFloat.ContainsKey(key))
				throw new System.MissingMemberException(string.Format("Key {0} not found in the current context", key));

			return contextFloat[key];
		}

		public string GetString(string key)
		{
			if (!contextString.ContainsKey(key))
				throw new System.MissingMemberException(string.Format("Key {0} not found in the current context", key));

			return contextString[key];
		}

		public bool TryGet(string key, ref object pElement)
		{
			if (!context.ContainsKey(key))
				return false;

			pElement = context[key];
			return true;
		}

		public bool TryGetFloat(string key, ref float pElement)
		{
			if (!contextFloat.ContainsKey(key))
				return false;

			pElement = contextFloat[key];
			return true;
		}

		public bool TryGetString(string key, ref string pElement)
		{
			if (!contextString.ContainsKey(key))
				return false;

			pElement = contextString[key];
			return true;
		}

		public void Set(string key, string value)
		{
			contextString[key] = value;
		}

		public void Set(string key, float value)
		{
			contextFloat[key] = value;
		}

		public void Set(string key, int value)
		{
			contextInt[key] = value;
		}

		public void Set<T>(string key, T value)
		{
			context[key] = value;
		}

		/// <summary>
		/// Removes the key from all four maps; maps without the key are left as they are.
		/// </summary>
		public void Unset(string key)
		{
			contextFloat.Remove(key);
			contextInt.Remove(key);
			contextString.Remove(key);
			context.Remove(key);
		}
	}
}
