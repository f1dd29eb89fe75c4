/*
 * Holds the player's missions in progress and converts them to and from one comma-joined string,
 * with each mission serializing itself.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace BrareLix.Model
{
	[Serializable]
	public class PlayerMissionInProgressModel
	{
		public List<MissionInProgress> PlayerMissions;

		public PlayerMissionInProgressModel()
		{
			PlayerMissions = new List<MissionInProgress>();
		}

		/// <summary>
		/// Count, Add and Deserialize handle a null list, while Remove, Clear, Serialize and the
		/// indexer use it directly.
		/// </summary>
		public int Count { get { return PlayerMissions == null ? 0 : PlayerMissions.Count; } }



		public void Add(MissionInProgress pMissionInProgress)
		{
			if (PlayerMissions == null)
				PlayerMissions = new List<MissionInProgress>();
			PlayerMissions.Add(pMissionInProgress);
		}
		public bool Remove(MissionInProgress pMissionInProgress)
		{
			return PlayerMissions.Remove(pMissionInProgress);
		}
		public void Clear()
		{
			PlayerMissions.Clear();
		}
		public string Serialize()
		{
			var missionStringsTable = new string[PlayerMissions.Count];
			for (int i = 0; i < PlayerMissions.Count; i++)
			{
				missionStringsTable[i] = PlayerMissions[i].Serialize();
			}
			return string.Join(",", missionStringsTable);
		}
		/// <summary>
		/// Always empties the list first, so a null or empty string leaves no missions. Each
		/// comma-separated part becomes one new MissionInProgress, which is added before it
		/// deserializes itself. A mission string that contains a comma is split into separate
		/// missions.
		/// </summary>
		public void Deserialize(string pString)
		{
			if (PlayerMissions == null)
				PlayerMissions = new List<MissionInProgress>();
			else
				PlayerMissions.Clear();

			if (string.IsNullOrEmpty(pString))
				return;

			var missionStringsTable = pString.Split(new[] { ',' });
			foreach (var missionString in missionStringsTable)
			{
				MissionInProgress newMission = new MissionInProgress();
				PlayerMissions.Add(newMission);
				newMission.Deserialize(missionString);
			}
		}

		public MissionInProgress this[int pIndex] { get { return PlayerMissions[pIndex]; } }
	}
}
