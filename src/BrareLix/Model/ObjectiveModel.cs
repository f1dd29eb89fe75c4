/*
 * Builds objective lists from comma-separated text and stores a player's progress on one
 * objective. Objectives.Parse expands one line into one Objective per pipe-separated amount.
 * ObjectiveInProgress saves its amount and status as one string with a '?' separator, and reads
 * them back with Deserialize.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using BrareLix.Tools;

namespace BrareLix.Model
{
	[Serializable]
	public class Objective
	{
		public MissionType				MissionT;
		public int						Amount;
		public string					TypeArgument;	/* First arg*/
		public string					EntityName;		/* Second arg (id of building or upgrade) */
		public List<CostAndReward>		Rewards;		/* All rewards when objective is accomplished */
	}

	[Serializable]
	[CSVSerializable(false, 44)]
	public class Objectives : List<Objective>
	{
		public Objectives() : base()
		{

		}
		public Objectives(int capacity) : base(capacity)
		{

		}
		public Objectives(IEnumerable<Objective> collection) : base(collection)
		{

		}
		/// <summary>
		/// Expects type,argument,amounts,entity. For example "T,arg,5|10,tower", where T names a
		/// MissionType, yields two objectives with Amount 5 and 10 that share the other fields.
		/// Fewer than four fields returns null, an unknown type name makes Enum.Parse throw, and
		/// any fields after the fourth are ignored.
		/// </summary>
		public static Objectives Parse(string pToParse)
		{
			Objectives objectives = new Objectives();
			var splittedParseObjective = pToParse.Split(new[] { ',' });
            if (splittedParseObjective.Length < 4)
                return null;

			var type = (MissionType)Enum.Parse(typeof(MissionType), splittedParseObjective[0]);
			var typeArgument = splittedParseObjective[1];
			var amounts = splittedParseObjective[2].Split(new[] { '|' });
			var entityName = splittedParseObjective[3];
			for (int i = 0; i < amounts.Length; i++)
			{
				int amount;
				// An amount that is not an integer, including an empty one, becomes 0 instead of
				// failing the whole line.
				if (!int.TryParse(amounts[i], out amount))
				{
					amount = 0;
				}
				var objective = new Objective()
				{
					MissionT = type,
					TypeArgument = typeArgument,
					Amount = amount,
					EntityName = entityName
				};
				objectives.Add(objective);
			}
			return objectives;
		}
	}


	[Serializable]
	public class ObjectiveInProgress
	{
		public int							Amount;
		public MissionProgressStatus		Status;

		public ObjectiveInProgress()
		{
			Amount = 0;
			Status = MissionProgressStatus.Unavailable;
		}

		/// <summary>
		/// Reads "amount?status". For example, "12?2" sets Amount 12 and status value 2. A string
		/// with no '?' resets both fields, and an unparsable status keeps the previous Status.
		/// </summary>
		public void Deserialize(string objString)
		{
			var infos = objString.Split(new[] { '?' });

			if (infos == null || infos.Length < 2)
			{
				Amount = 0;
				Status = MissionProgressStatus.Unavailable;
				CustomDebug.LogWarning("[ObjectiveInProgress] Deserialize has failed");
				return;
			}

			if (!int.TryParse(infos[0], out Amount))
				Amount = 0;
			var intStatus = 0;
			if (int.TryParse(infos[1], out intStatus))
			{
				Status = (MissionProgressStatus)intStatus;
			}
		}
		public string Serialize()
		{
			return string.Format("{0}?{1}", Amount, (int)Status);
		}
	}
}
