using System;
using UnityEngine;
using BrareLix.Tools;
using System.Runtime.Serialization;

namespace BrareLix.Model
{
#if UNITY_EDITOR
	using UnityEditor;
#endif

	[Serializable]
	[CSVSerializable(false, 44)]
	public class LevelDataModel
	{
		[CSVColumnIndex(0)]
		[DataMember(Name = "Level")]
		public int Level;									// **Level** Triggering Level
		[CSVColumnIndex(1)]
		[DataMember(Name = "NeededXp")]
		public int NeededXp;								// XP needed to have for trigger that level
		[CSVColumnIndex(2)]
		[DataMember(Name = "TotalXp")]
		public int TotalXp;									// Total XP to have
		[CSVColumnIndex(3)]
		[DataMember(Name = "AttackCost")]
		public int AttackCost;								// Attack Cost

		public LevelDataModel Clone()
		{
			var leveldata = new LevelDataModel()
			{
				Level = this.Level,
				NeededXp = this.NeededXp,
				TotalXp = this.TotalXp,
				AttackCost = this.AttackCost
			};
			return leveldata;
		}
	}
}
