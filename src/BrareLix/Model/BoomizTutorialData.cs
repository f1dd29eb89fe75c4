/*
 * Loads the "BoomizTutorial" CSV text asset from the "gamedata" bundle into a list of
 * MissileDirective rows, then answers lookups by missile name and attack mode.
 * LoadBoomizTutorialData must run before any getter, because every getter iterates
 * AllMissileDirectives, which is null until then. Each getter scans the rows in file order and
 * returns a field of the first row that matches both the name and the mode flag. If no row
 * matches, the getter returns 0, or a fixed placeholder text for dialogs.
 */
using System.Collections.Generic;
using BrareLix.Controller;
using BrareLix.Tools;
using UnityEngine;
using System.Runtime.Serialization;
namespace BrareLix.Model
{
	public class BoomizTutorialData
	{
		/// <summary>
		/// Rows are kept in CSV order, so when several rows share a name and mode, only the first
		/// is ever returned.
		/// </summary>
		public List<MissileDirective> AllMissileDirectives;

		public BoomizTutorialData()
		{
		}

		public void LoadBoomizTutorialData()
		{
			TextAsset boomizTutorialCSV = GameController.Instance.AssetBundleController.GetAssetInBundle<TextAsset>("gamedata", "BoomizTutorial");
			AllMissileDirectives = CSVSerialization.Deserialize<MissileDirective>(boomizTutorialCSV.text);
		}

		/// <summary>
		/// A missing row and a row whose X is 0 both return 0, so a caller cannot tell them apart.
		/// </summary>
		public float GetBoomizTutorialPathpositionX(string pMissileName, bool pFightMode)
		{
			float defaultValue = 0;
			foreach(MissileDirective ms in AllMissileDirectives)
			{
				if (ms.MissileName == pMissileName && ms.IsInAttack == pFightMode)
				{
					return ms.TutoPathPosX;
				}
			}
			return defaultValue;
		}

		public float GetBoomizTutorialPathpositionY(string pMissileName, bool pFightMode)
		{
			float defaultValue = 0;
			foreach(MissileDirective ms in AllMissileDirectives)
			{
				if (ms.MissileName == pMissileName && ms.IsInAttack == pFightMode)
				{
					return ms.TutoPathPosY;
				}
			}
			return defaultValue;
		}
			
		public float GetBoomizTutorialPathAngle(string pMissileName, bool pFightMode)
		{
			float defaultValue = 0;
			foreach(MissileDirective ms in AllMissileDirectives)
			{
				if (ms.MissileName == pMissileName && ms.IsInAttack == pFightMode)
				{
					return ms.TutoPathAngle;
				}
			}
			return defaultValue;
		}

		/// <summary>
		/// Unlike the numeric getters, a miss returns a fixed placeholder text rather than null or
		/// empty.
		/// </summary>
		public string GetBoomizTutorialDialog(string pMissileName, bool pFightMode)
		{
			string defaultValue = "Donno this one...";
			foreach(MissileDirective ms in AllMissileDirectives)
			{
				if (ms.MissileName == pMissileName && ms.IsInAttack == pFightMode)
				{
					return ms.Dialog;
				}
			}
			return defaultValue;
		}

		[System.Serializable]
		[CSVSerializable(false, 44, new char[] { })]
		public class MissileDirective
		{

			// The column indices map CSV columns 0 to 5 onto these six fields in declaration
			// order.
			[DataMember(Name = "MissileName")][CSVColumnIndex(0)]public string MissileName; 
			[DataMember(Name = "IsInAttack")][CSVColumnIndex(1)]public bool IsInAttack; 
			[DataMember(Name = "TutoPathPosX")][CSVColumnIndex(2)]public float TutoPathPosX; 
			[DataMember(Name = "TutoPathPosY")][CSVColumnIndex(3)]public float TutoPathPosY; 
			[DataMember(Name = "TutoPathAngle")][CSVColumnIndex(4)]public float TutoPathAngle; 
			[DataMember(Name = "Dialog")][CSVColumnIndex(5)]public string Dialog;
		}


	}
}
