/*
 * Defines a mission row read from CSV columns 0–7. Columns 2–5 are parsed together into
 * Objectives. The key used to localize the objective text is built from the first objective and
 * cached.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using BrareLix.Tools;
using System.Runtime.Serialization;

namespace BrareLix.Model
{
	[Serializable]
	[CSVSerializable(true, 1, new char[] { ',' })]
	public class Mission
	{
		[CSVColumnIndex(0)]
		[DataMember(Name = "QuestID")]
		public string					MissionId;
		[CSVMultiColumnParsing(2, 3, 4, 5)]
		public Objectives				Objectives;
		[CSVColumnIndex(1)]
		[DataMember(Name = "Name")]
		public string					Name;
		private string _objectiveToLocalize;
		public string ObjectiveToLocalize
		{
			get
			{
				// A null or empty cache is rebuilt on every read. A value given through the setter
				// stays in place.
				if (string.IsNullOrEmpty(_objectiveToLocalize))
				{
					if (Objectives != null && Objectives != null && Objectives.Count > 0)
					{
						// Ids containing "_A" or "_Q" use only the first objective's argument, in
						// lower case. Any other id becomes "$type_argument_entity" in lower case,
						// and empty parts are dropped. For example, type Kill with entity Tank
						// gives "$kill_tank".
						if (MissionId.Contains("_A") || MissionId.Contains("_Q"))
						{
							_objectiveToLocalize = Objectives[0].TypeArgument.ToLower();
						}
						else
						{
							var objective = Objectives[0];
							_objectiveToLocalize = string.Format("${0}{1}{2}", objective.MissionT.ToString(),
							(!string.IsNullOrEmpty(objective.TypeArgument) ? "_" + objective.TypeArgument : string.Empty),
							(!string.IsNullOrEmpty(objective.EntityName) ? "_" + objective.EntityName : string.Empty)).ToLower();
						}
					}
				}
				return _objectiveToLocalize;
			}
			set
			{
				_objectiveToLocalize = value;
			}
		}
		[CSVColumnIndex(6)]
		[DataMember(Name = "Rewards")]
		public List<CostAndReward>		rewards;

		[CSVColumnIndex(7)]
		[DataMember(Name = "AllowedButtons")]
		public List<string> InteractableUIButtons;

		public Mission()
		{
			MissionId = string.Empty;
			Name = string.Empty;
			Objectives = new Objectives();
			InteractableUIButtons = new List<string>();
		}

		// Only a trailing "_A" counts here, while the localization check above matches "_A"
		// anywhere in the id.
		public bool IsAchievement
		{
			get
			{
				return MissionId.EndsWith("_A");
			}
		}

		public Mission Clone()
		{
			// Rewards must be non-null, because the List copy constructor throws on null. The
			// copied list shares its reward objects with the source. Allowed buttons keep the
			// constructor's empty list.
			var newMission = new Mission()
			{
				MissionId = MissionId,
				Objectives = new Objectives(this.Objectives),
				Name = Name,
				rewards = new List<CostAndReward>(this.rewards)
			};
			return newMission;
		}
	}
}
