using System.Collections.Generic;
using UnityEngine;
using System;

namespace BrareLix.Model
{
#if UNITY_EDITOR
	using UnityEditor;
#endif

	[Serializable]
	public class EntityAction
	{

		public const string ACTION_NAME_CUT						= "CUT";
		public const string ACTION_NAME_UPGRADE					= "UPGRADE";
		public const string ACTION_NAME_UPGRADE_BOOMY			= "UPGRADE_BOOMY";
		public const string ACTION_NAME_UPGRADE_POWER			= "UPGRADE_POWER";
		public const string ACTION_NAME_RECOLT					= "RECOLT";
		public const string ACTION_NAME_AD_WATCHED				= "AD_WATCHED";
        public const string ACTION_NAME_VALIDATE_ENTITY_PURCHASE= "VALIDATE_ENTITY_PURCHASE";
        #region Time_NODE
        public const string TIME_ACTION_NAME_UPGRADING			= "UPGRADING";							// used to have a timer on upgrade
		public const string TIME_ACTION_NAME_UPGRADING_BOOMY	= "UPGRADING_BOOMY";                    // used to have the timer for the Boomy upgrade
		public const string TIME_ACTION_NAME_UPGRADING_POWER	= "UPGRADING_POWER";                    // Power
		public const string TIME_ACTION_NAME_RESET_THEATER		= "RESET_AD";
																									    #endregion

		public string			actionId;
		public ActionType		actionType;													// MANUAL, AUTOMATIC, CYCLE, SIGNAL_ON, SIGNAL_OFF
		public long							delay;											// Delay before the action is triggered
		public List<Condition>				conditions;										// List of conditions to respect to be able to do this action
		public List<CostAndReward> 			costs;											// List of costs triggered when processing this action
		public List<CostAndReward> 			rewards;										// Rewards produced per cycle or on processing
		public int							productionMaxValue;								// maximum number of a given reward type produced before having production stock full (apply maxCapacity)
	}
}
