/*
 * Stores a mission's progress as text in the form "Id@objective|objective". For example, "M1@a|b"
 * gives Id "M1" and two objectives.
 */
using BrareLix.Error;
using System;
using System.Collections.Generic;

namespace BrareLix.Model
{
	[Serializable]
	public class MissionInProgress
	{
		public string					Id;
		public List<ObjectiveInProgress> objectives;

		public MissionInProgress()
		{
			Id = string.Empty;
			objectives = new List<ObjectiveInProgress>();
		}

		public void Deserialize(string pString)
		{
			// The text must contain '@'. Without it IndexOf returns -1 and Substring throws.
			var separatorIndex = pString.IndexOf('@');
			Id = pString.Substring(0, separatorIndex);
			var objString = pString.Substring(separatorIndex + 1);
			// An empty part after '@' yields no objectives. Parsed objectives are appended to the
			// existing list, which is not cleared first.
			var objectiveStringTable = objString.Length == 0 ? new string[0] : objString.Split(new[] { '|' });
			foreach (var objectiveString in objectiveStringTable)
			{
				ObjectiveInProgress objective = new ObjectiveInProgress();
				objectives.Add(objective);
				objective.Deserialize(objectiveString);
			}
		}

		public string Serialize()
		{
			var objectiveStringTable = new string[objectives.Count];
			for (int i = 0; i < objectives.Count; i++)
			{
				objectiveStringTable[i] = objectives[i].Serialize();
			}
			return string.Format("{0}@{1}", Id, string.Join("|", objectiveStringTable));
		}
	}
}
