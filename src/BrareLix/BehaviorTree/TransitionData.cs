/*
 * Plain data holders: a list of strings, a list of entity descriptions, and one entity's id with a
 * level that starts at 1.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BrareLix.BehaviorTree
{
	public class StringList
	{
		public List<string> Strings = new List<string>();
	}

	public class EntitiesDescription
	{
		public List<EntityDescription> Entities = new List<EntityDescription>();
	}

	[System.Serializable]
	public class EntityDescription
	{
		public string id;
		public int level = 1;
	}
}
