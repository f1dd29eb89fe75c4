/*
 * Holds one player's client-side state. That state covers profile fields, five map models of
 * placed entities, capped virtual currency balances, missile and power loadouts, bonuses, missions
 * and XP. Loading runs in a fixed order: BeginInitialization sets defaults, SetData applies each
 * backend key/value pair, and EndInitialization marks IsInit and raises
 * OnAllPlayerDataInitialized. Currency and XP change through SetVirtualCurrencyData, CreditRewards
 * and PayCost(s), which update VirtualCurrency and then raise OnVirtualCurrencyChanged or
 * OnXpChanged. Entity lookups treat MapType.Count as every map and reach a single map through
 * GetPlayerMapModel.
 */
using UnityEngine;
using System.Collections.Generic;
using BrareLix;
using BrareLix.Core;
using BrareLix.Controller;
using BrareLix.Error;
using BrareLix.Lang;
using PlayFab;
using PlayFab.ClientModels;
using System;

namespace BrareLix.Model
{
	/// <summary>
	/// Dispose only clears the four event delegates; it releases nothing else.
	/// </summary>
	public class PlayerData : IDisposable, IVirtualCurrenciesOwner, IFightEntitiesOwner, ICityEntitiesOwner
	{
		/// <summary>
		/// Una specie di pretty event trigger per il player, insomma: non ci sono trigger, ma gli avvisiamo chi ci e' dentro
		/// </summary>
		public event System.Action OnXpChanged {
			add { OnXpChanged_Internal += value; }
			remove { OnXpChanged_Internal -= value; }
		}
		/// <summary>
		/// Backing delegate for OnXpChanged; raised only from CreditRewards when an Experience
		/// reward is credited, and cleared by ResetAfterFight and Dispose.
		/// </summary>
		System.Action OnXpChanged_Internal;

		/// <summary>
		/// Una specie di pretty event trigger per il player, insomma: non ci sono trigger, ma gli avvisiamo chi ci e' dentro
		/// </summary>
		public event System.Action OnVirtualCurrencyChanged {
			add { OnVirtualCurrencyChanged_Internal += value; }
			remove { OnVirtualCurrencyChanged_Internal -= value; }
		}
		System.Action OnVirtualCurrencyChanged_Internal;
		/// <summary>
		/// Lets outside code raise OnVirtualCurrencyChanged after changing VirtualCurrency entries
		/// directly, since the backing delegate is private.
		/// </summary>
		public void InvokeOnVirtualCurrencyChanged()
		{
			if(OnVirtualCurrencyChanged_Internal!=null)
			{
				OnVirtualCurrencyChanged_Internal();
			}
		}

		public event Action OnAllPlayerDataInitialized{
			add{OnAllPlayerDataInitialized_Internal+=value;}
			remove{OnAllPlayerDataInitialized_Internal-=value;}
		}
		System.Action OnAllPlayerDataInitialized_Internal;

		public event Action OnPlayerNameChanged{
			add{onPlayerNameChanged_Internal+=value;}
			remove{onPlayerNameChanged_Internal-=value;}
		}
		/// <summary>
		/// Raised only by ForcePlayerNameLocalization, and only when the localized name differs
		/// from the previous one.
		/// </summary>
		Action onPlayerNameChanged_Internal;

		static bool _isGodMode = false;
		/// <summary>
		/// This flag enables god mode for building&fighting: god mode does not check costs
		/// Always false in this build
		/// </summary>
		public static bool IsGodMode { 
			// The setter discards its value, so the IsGodMode early returns in this class never
			// run and costs and rewards are always applied.
			get{ 
				return false;
			} 
			set{
			}
		}
		public bool IsInit{ get; private set;}
		public string PlayerName = string.Empty;

		/// <summary>
		/// Starts true; set false only when the "tuto" key loads as "done". SerializePlayerData
		/// writes "done" back when this is false.
		/// </summary>
		public bool IsInTuto = true;
		public string tutoStep = string.Empty;
		public PlayerMapModel cityMapData{get;set;}
		public PlayerMapModel defenseMapData{get;set;}
		public PlayerMapModel MantaMapData{get;set;}
		public PlayerMapModel MineMapData{get;set;}
		public PlayerMapModel WhaleMapData{get;set;}
		public PlayerStatistics PlayerStats{ get; private set; }
		public List<ItemInstance> Inventory{get;set;}
		public Dictionary<string,CurrencyCurrentMax> VirtualCurrency{get;set;}
		/// <summary>
		/// long.MaxValue after BeginInitialization; replaced only by a positive value from
		/// "tuto_nextstep_timestamp".
		/// </summary>
		public long TimestampNextStepTuto{get;private set;}
		public UserAccountInfo AccountInfo{ get; internal set; }
		public Dictionary<FightEntityType, PlayerFightEntitiesModel> FightEntityData { get; private set; }
		/// <summary>
		/// Shortcut into FightEntityData; the constructor adds both the Missile and Power entries,
		/// so these lookups find them.
		/// </summary>
		public PlayerFightEntitiesModel MissileData
		{
			get
			{
				return FightEntityData[FightEntityType.Missile];
			}
			private set
			{
				FightEntityData[FightEntityType.Missile] = value;
			}
		}
		public PlayerFightEntitiesModel PowerData
		{
			get
			{
				return FightEntityData[FightEntityType.Power];
			}
			private set
			{
				FightEntityData[FightEntityType.Power] = value;
			}
		}
		public PlayerBonuses Bonuses { get; private set; }

		/// <summary>
		/// Ecco gente: questo e' il numero di incrementi di possono fare sugli id dentro il '''singolo pannello produzione''' ANCHE QUELLI CHE HANNO GIA' LA PROD ASSOCIATA
		/// come risultato un id su un pannello non indica univocamente un edificio
		/// </summary>
		public int nextID;
		/// <summary>
		/// Day values read from "MissionUpdate" as "create,cancel"; a part that fails to parse
		/// falls back to the Day of the server's current time.
		/// </summary>
		public long DayCreatQuest;
		public long DayCancelQuest;
		/// <summary>
		/// Missioni in sospeso. Chiave: idMissione
		/// </summary>
		public PlayerMissionInProgressModel MissionsInProgress;
		public List<PlayerLeaderboardEntry> LeaderBoardList;

		/// <summary>
		/// Creates every sub-model empty so SetData can overwrite them in place with
		/// JsonUtility.FromJsonOverwrite; IsInit stays false until EndInitialization.
		/// </summary>
		public PlayerData()
		{
			IsInit=false;
			
			cityMapData = new PlayerMapModel();
			defenseMapData = new PlayerMapModel();
			MantaMapData = new PlayerMapModel();
			MineMapData = new PlayerMapModel();
			WhaleMapData = new PlayerMapModel();
			Bonuses = new PlayerBonuses();
			Inventory = new List<ItemInstance>();
			VirtualCurrency = new Dictionary<string, CurrencyCurrentMax>();
			PlayerStats = new PlayerStatistics();
			FightEntityData = new Dictionary<FightEntityType, PlayerFightEntitiesModel>();
			FightEntityData.Add(FightEntityType.Missile, new PlayerFightEntitiesModel());
			FightEntityData.Add(FightEntityType.Power, new PlayerFightEntitiesModel());
			MissionsInProgress = new PlayerMissionInProgressModel();
		}
		/// <summary>
		/// Stores the passed list reference itself, so later changes to that list show up in
		/// Inventory.
		/// </summary>
		public void SetInventoryData(List<ItemInstance> pInventory)
		{
			Inventory = pInventory;
		}

		/// <summary>
		/// Drops only the XP and currency subscribers; OnAllPlayerDataInitialized and
		/// OnPlayerNameChanged keep theirs, unlike Dispose.
		/// </summary>
		public void ResetAfterFight()
		{
			OnXpChanged_Internal=null;
			OnVirtualCurrencyChanged_Internal=null;
		}
		/// <summary>
		/// First loading step. These defaults stay in place for any key that SetData never
		/// receives.
		/// </summary>
		public void BeginInitialization()
		{
			PlayerName = BrareLix.Lang.LocalizationManager.ToLocalized("$no_name");
			TimestampNextStepTuto = long.MaxValue;
			IsInTuto = true;
			DayCreatQuest = 0;
		}
		/// <summary>
		/// Both overloads feed each pair to SetData_Internal; the UserDataRecord form uses only the
		/// record's Value string.
		/// </summary>
		public void SetData(Dictionary<string,string> pData){
			foreach(KeyValuePair<string,string> kipv in pData){
				SetData_Internal(kipv.Key, kipv.Value);

			}
		}

		public void SetData(Dictionary<string,UserDataRecord> pData){
			foreach(KeyValuePair<string,UserDataRecord> kipv in pData){

				SetData_Internal(kipv.Key, kipv.Value.Value);
			}
		}

		/// <summary>
		/// Unrecognized keys are ignored. Map, missile, power and bonus keys use
		/// JsonUtility.FromJsonOverwrite, which updates the existing object and leaves fields
		/// absent from the JSON unchanged.
		/// </summary>
		void SetData_Internal(string pKey, string pValue)
		{
			if(pKey=="nextID"){
				// On a parse failure int.TryParse sets nextID to 0.
				int.TryParse(pValue, out nextID);
			}else if(pKey=="cityMap"){
				JsonUtility.FromJsonOverwrite(pValue,cityMapData);
			}else if(pKey=="defMap"){
				JsonUtility.FromJsonOverwrite(pValue,defenseMapData);
			}else if(pKey=="whaleMap"){
				JsonUtility.FromJsonOverwrite(pValue,WhaleMapData);
			}else if(pKey=="mantaMap"){
				JsonUtility.FromJsonOverwrite(pValue,MantaMapData);
			}else if(pKey=="mineMap"){
				JsonUtility.FromJsonOverwrite(pValue,MineMapData);
			}else if(pKey=="name"){
				// The stored name goes through localization, and the result is also registered
				// under PLAYER_NAME for other localized text.
				PlayerName = LocalizationManager.ToLocalized(pValue);
				LocalizationManager.SetLocalizationKey("PLAYER_NAME", PlayerName);
			}else if(pKey=="tuto"){
				tutoStep = pValue;
				if(tutoStep=="done")
				{
					IsInTuto=false;
				}
			}else if(pKey=="tuto_nextstep_timestamp"){
				long l;
				// Zero, negative or unparsable values keep the current timestamp.
				if(long.TryParse(pValue,out l) && l>0)
				{
						TimestampNextStepTuto = l;
				}
			}else if(pKey=="MissionUpdate") {
				// Expects two comma-separated numbers, e.g. "12,15" gives DayCreatQuest 12 and
				// DayCancelQuest 15.
				string[] dates =  pValue.Split(',');
				if(!long.TryParse(dates[0], out DayCreatQuest)) {
					DayCreatQuest = TimeProvider.GetServersNow().Day;
				}
				if(!long.TryParse(dates[1], out DayCancelQuest)) {
					DayCancelQuest = TimeProvider.GetServersNow().Day;
				}
			}else if(pKey=="MissionStatus") {
				MissionsInProgress.Deserialize(pValue);
			}else if(pKey=="missile_data"){
				JsonUtility.FromJsonOverwrite(pValue,MissileData);
			}else if(pKey=="power_data"){
				JsonUtility.FromJsonOverwrite(pValue,PowerData);
			}else if(pKey=="Bonuses")
			{
				JsonUtility.FromJsonOverwrite(pValue,Bonuses);
			}
		}

		/// <summary>
		/// Last loading step; handlers subscribed after this call are not notified for it.
		/// </summary>
		public void EndInitialization()
		{
			IsInit = true;
			if(OnAllPlayerDataInitialized_Internal!=null)
			{
				OnAllPlayerDataInitialized_Internal();
			}
		}

		/// <summary>
		/// Sets one-shot playerData.VirtualCurrency Dictionary from the Dictionary that returns from: GetUserInventoryResult.VirtualCurrency, GetAccountInfoResult.VirtualCurrency.
		/// </summary>
		/// <param name="pVirtualCurrencies">GetUserInventoryResult.VirtualCurrency  OR GetAccountInfoResult.VirtualCurrency</param>
		public void SetVirtualCurrencyData(Dictionary<string,int> pVirtualCurrencies)
		{
			// Walks the fixed key list, not the input, so every known currency gets an entry. A
			// key absent from the input is set to 0, and input keys not in the list are ignored.
			foreach(string s in CostAndReward.ALL_CURRENCY_KEY)
			{
				int i=0;
				if(!pVirtualCurrencies.TryGetValue(s, out i))
				{
					i=0;
				}
				// Existing entries keep their Max and only take the new Current; the entry is
				// read, changed and written back.
				if(VirtualCurrency.ContainsKey(s))
				{
					CurrencyCurrentMax current = VirtualCurrency[s];
					current.Current=i;
					VirtualCurrency[s]=current;
				}else{
					// New entries get Max int.MaxValue for "HC" and 0 for every other code. With
					// Max 0, CreditRewards computes max(0, min(0 - Current, amount)) = 0, so
					// nothing is credited until that Max is raised.
					VirtualCurrency.Add(s, new CurrencyCurrentMax(){Current=i,Max= s=="HC"?int.MaxValue:0});
				}
			}
			if(OnVirtualCurrencyChanged_Internal!=null)
            {
                OnVirtualCurrencyChanged_Internal();
            }
		}

		/// <summary>
		/// Fa l'aumento VirtualCurrency. Per ogni reward a seconda del tipo gestisce diversamente l'aumento di risorsa
		/// </summary>
		/// <returns>I veri rewards, usabili per il messaggino di feedback</returns>
		/// <param name="pRewards">List of rewards to credit</param>
		public List<CostAndReward> CreditRewards(List<CostAndReward> pRewards)
		{
            if (IsGodMode)
                return pRewards;
			List<CostAndReward> realRewards = new List<CostAndReward> ();
			bool shouldInvokeOnVirtualCurrencyChanged = false;
			bool shouldInvokeOnXpChanged = false;
			foreach(CostAndReward car in pRewards)
			{
				if(car.IsCurrency())
				{
					// Expects the currency code to have an entry already; a missing code makes the
					// dictionary indexer throw KeyNotFoundException.
					CurrencyCurrentMax space = VirtualCurrency[CostAndReward.GetVirtualCurrencyCode(car)];
					// Credit is clipped to the free space. E.g. Max 1000, Current 950, amount 100
					// gives min(50, 100) = 50, so Current becomes 1000 and the reward reports 50.
					// If Current already exceeds Max, the negative space is clamped to 0.
					int realamount = Math.Max(0, Math.Min(space.Max - space.Current, car.amount));
					space.Current += realamount;
					VirtualCurrency[CostAndReward.GetVirtualCurrencyCode(car)] = space;
					shouldInvokeOnVirtualCurrencyChanged=true;
					// The returned list carries the credited amount, not the requested one, for
					// feedback messages.
					realRewards.Add(new CostAndReward(){amount=realamount,id=car.id,type=car.type});
				}else if(car.type==CostAndRewardType.Experience)
				{
					// Experience goes to PlayerStats.XP without a cap and sets both event flags.
					UpdateExperiencePlayer(car.amount);
					shouldInvokeOnVirtualCurrencyChanged=true;
					shouldInvokeOnXpChanged=true;
					realRewards.Add(car.Clone());
				}else if(car.type==CostAndRewardType.Bonus)
				{
					// Bonus rewards become timed bonuses stamped with server time in ticks and are
					// sent through the NetworkController at once. They are not included in the
					// returned list.
					Bonuses.AddTimedBonus(new PlayerTimedBonusModel(){
						Value=car.amount,
						ID=car.id,
						Timestamp = TimeProvider.GetServersNow().Ticks
					});
					Singleton<GameController>.Instance.NetworkController.UpdateBonuses();
				}
			}
			// Each event fires at most once, after all rewards are processed.
			if(shouldInvokeOnVirtualCurrencyChanged && OnVirtualCurrencyChanged_Internal!=null)
			{
				OnVirtualCurrencyChanged_Internal();
			}
			if(shouldInvokeOnXpChanged && OnXpChanged_Internal!=null)
			{
				OnXpChanged_Internal();
			}
			return realRewards;
		}

		/// <summary>
		/// True as soon as any reward targets a currency at or above its Max; a null or empty list
		/// gives false.
		/// </summary>
		public bool AreMaxStorageCapacitiesReached(List<CostAndReward> pRewardsToCheck) {
			if(pRewardsToCheck == null) return false;

			foreach(CostAndReward reward in pRewardsToCheck) {
				if(IsMaxStorageCapacityReached(reward)) return true;
			}
			return false;
		}

		public bool IsMaxStorageCapacityReached(CostAndReward pReward) {
			// Non-currency rewards never count as full.
			if(!pReward.IsCurrency()) return false;

			string key = CostAndReward.GetVirtualCurrencyCode(pReward);
			return(VirtualCurrency[key].Current >= VirtualCurrency[key].Max); 
		}

		/// <summary>
		/// Checks the virtual currencies resources.
		/// </summary>
		/// <returns><c>true</c>, if the specified costs just all, enough virtual currency, <c>false</c> otherwise..</returns>
		/// <param name="pCosts">P costs.</param>
		public bool HasCosts(List<CostAndReward> pCosts)
		{
			if(IsGodMode || pCosts == null)
				return true;
			
			// A null list counts as affordable. Once one cost fails, && skips HasCost for the
			// rest, so a later unknown code does not throw.
			bool hasCosts = true;
			foreach(CostAndReward c in pCosts)
			{
				hasCosts = hasCosts && HasCost(c);
			}
			return hasCosts;
		}

		/// <summary>
		/// Checks the virtual currency resources.
		/// </summary>
		/// <returns><c>true</c>, if the specified costs just all, enough virtual currency, <c>false</c> otherwise..</returns>
		/// <param name="pCost">P cost.</param>
		public bool HasCost(CostAndReward pCost)
		{
			if(IsGodMode)
				return true;
			
			// A code without an entry throws NotImplementedException instead of returning false;
			// an amount equal to the balance is enough.
			string code = CostAndReward.GetVirtualCurrencyCode(pCost);
			if(!VirtualCurrency.ContainsKey(code))
				throw new System.NotImplementedException();
			
			return pCost.amount <= VirtualCurrency[code].Current;
		}

		/// <summary>
		/// Pay the virtual currencies costs.
		/// </summary>
		/// <param name="pCosts">P costs.</param>
		public void PayCosts(List<CostAndReward> pCosts)
		{
			if(IsGodMode || pCosts == null)
				return;
			
			// Each cost is subtracted in turn, and the currency event fires once at the end.
			foreach(CostAndReward c in pCosts)
			{
				payCost_Internal(c);
			}
			if(OnVirtualCurrencyChanged_Internal!=null)
            {
                OnVirtualCurrencyChanged_Internal();
            }
		}

		/// <summary>
		/// Pay the virtual currency cost.
		/// </summary>
		/// <param name="pCost">P cost.</param>
		public void PayCost(CostAndReward pCost)
		{
			if(IsGodMode)
				return;
			payCost_Internal (pCost);
			if(OnVirtualCurrencyChanged_Internal!=null)
			{
				OnVirtualCurrencyChanged_Internal();
			}
		}

		/// <summary>
		/// Subtracts the amount as given without checking the balance; HasCost and HasCosts are the
		/// separate check. The entry is read, changed and written back into the dictionary.
		/// </summary>
		void payCost_Internal(CostAndReward pCost) {
			if(IsGodMode)
				return;

			string code = CostAndReward.GetVirtualCurrencyCode(pCost);
			if(!VirtualCurrency.ContainsKey(code))
				throw new System.NotImplementedException();
			
			var newVal = (VirtualCurrency[code]);
			newVal.Current -= pCost.amount;
			VirtualCurrency[code] = newVal;
		}

		/// <summary>
		/// Gets the resource current value, 0 if the resource is not known/available
		/// </summary>
		/// <returns>The resource holded.</returns>
		/// <param name="pIdCurrency">P identifier currency.</param>
		public int GetCurrency(string pIdCurrency)
		{
			if(VirtualCurrency.ContainsKey(pIdCurrency))
			{
				return VirtualCurrency[pIdCurrency].Current;
			}
			
			return 0;
		}

		
		/// <summary>
		/// Gets the resource max value, int.maxValue if the resource is not known/available
		/// </summary>
		/// <returns>The resource max holable.</returns>
		/// <param name="pIdCurrency">P identifier currency.</param>
		public int GetMaxCurrency(string pIdCurrency)
		{
			// "HC" is always reported as unbounded, whatever its stored Max.
			if(pIdCurrency=="HC")
			{
				return int.MaxValue;
			}
			if(VirtualCurrency.ContainsKey(pIdCurrency))
			{
				return VirtualCurrency[pIdCurrency].Max;
			}
			
			return int.MaxValue;
		}

		/// <summary>
		/// Missile attack capacity is the count of attack_whale entities on the whale map, at least
		/// 1. Missile defense capacity is the count of missile_launcher entities on the defense map
		/// and can be 0. Power is fixed at 2, and any other type gives 0.
		/// </summary>
		public int GetFightEntityMaxCapacity(FightEntityType pFightEntityType, bool pIsAttack)
		{
			switch (pFightEntityType)
			{
				case FightEntityType.Missile:
					if (pIsAttack)
					{
						return Mathf.Max(1, GetCityEntities("attack_whale", MapType.Whale).Count);
					}
					else
					{
						return GetCityEntities("missile_launcher", MapType.Defense).Count;
					}
				case FightEntityType.Power:
					return 2;
			}

			return 0;
		}
        
        /// <summary>
        /// The loadout is checked first, so an empty Attacks or Defenses list gives AttackMissing
        /// even if the defense map is also incomplete. Then the defense map must hold an active
        /// bunker and an active missile_launcher.
        /// </summary>
        public CanFightResult CanFight()
        {
            if (MissileData.Attacks.Count == 0 || MissileData.Defenses.Count == 0)
                return CanFightResult.AttackMissing;

            if (defenseMapData.entitiesOnMap.Find(pe => pe.IsActiveDefenseEntity && pe.gameDefinitionId == "bunker") == null
                || defenseMapData.entitiesOnMap.Find(pe => pe.IsActiveDefenseEntity && pe.gameDefinitionId == "missile_launcher") == null)
                return CanFightResult.DefenseMissing;


            return CanFightResult.Ok;
        }
		
		/// <summary>
		/// Writes only name, city map, defense map and tutorial progress, under the keys
		/// SetData_Internal reads back. A finished tutorial is written as "done", so reloading sets
		/// IsInTuto false. The name is written in its localized form.
		/// </summary>
		public Dictionary<string, string> SerializePlayerData()
		{
			var re = new Dictionary<string, string>(){
				{"name",PlayerName},
				{"cityMap",JsonUtility.ToJson(cityMapData)},
				{"defMap",JsonUtility.ToJson(defenseMapData)},
				{"tuto",IsInTuto ? tutoStep : "done"}
			};
			return re;
		}

		/// <summary>
		/// Updates the experience player (+pExperience)
		/// </summary>
		/// <param name="pExperience">P experience.</param>
		void UpdateExperiencePlayer(int pExperience)
		{
			PlayerStats.XP += pExperience;
		}
		


		/// <summary>
		/// MapType.Count, the default, searches every map in MapType order and returns the first
		/// match; any other value searches only that map. Returns null when nothing matches.
		/// </summary>
		public PlayerEntity GetCityEntity(int pID, MapType pMapToLook = MapType.Count)
		{
			PlayerEntity re = null;
			if(pMapToLook==MapType.Count)
			{
				var l = GetAllCityEntities();
				re = l.Find(pe=>pe.id==pID);
			}else
			{
				re = GetPlayerMapModel(pMapToLook).entitiesOnMap.Find(pe=>pe.id==pID);
			}
			return re;
		}

		public PlayerEntity GetCityEntity(string pGameDefinitionID, MapType pMapToLook = MapType.Count)
		{
			PlayerEntity re = null;
			if(pMapToLook==MapType.Count)
			{
				var l = GetAllCityEntities();
				re = l.Find(pe=>pe.gameDefinitionId==pGameDefinitionID);
			}else
			{
				re = GetPlayerMapModel(pMapToLook).entitiesOnMap.Find(pe=>pe.gameDefinitionId==pGameDefinitionID);
			}
			return re;
		}

		/// <summary>
		/// Same filtering as GetCityEntity, but returns every match, or an empty list when none
		/// match.
		/// </summary>
		public List<PlayerEntity> GetCityEntities(int pID, MapType pMapToLook = MapType.Count)
		{
			List<PlayerEntity> re = null;
			if(pMapToLook==MapType.Count)
			{
				var l = GetAllCityEntities();
				re = l.FindAll(pe=>pe.id==pID);
			}else
			{
				re = GetPlayerMapModel(pMapToLook).entitiesOnMap.FindAll(pe=>pe.id==pID);
			}
			//Ok, ce lo impianto qui: in questo modo tutto il codice esistente va bene, mentre non va piu' bene il codice che capita in mano a qualcuno che si sente estroso
			if(re==null)
			{
				re = new List<PlayerEntity>(0);
			}
			return re;
		}
		public List<PlayerEntity> GetCityEntities(string pGameDefinitionID, MapType pMapToLook = MapType.Count)
		{
			List<PlayerEntity> re = null;
			if(pMapToLook==MapType.Count)
			{
				var l = GetAllCityEntities();
				re = l.FindAll(pe=>pe.gameDefinitionId==pGameDefinitionID);
			}else
			{
				re = GetPlayerMapModel(pMapToLook).entitiesOnMap.FindAll(pe=>pe.gameDefinitionId==pGameDefinitionID);
			}
			//Ok, ce lo impianto qui: in questo modo tutto il codice esistente va bene, mentre non va piu' bene il codice che capita in mano a qualcuno che si sente estroso
			if(re==null)
			{
				re = new List<PlayerEntity>(0);
			}
			return re;
		}
		/// <summary>
		/// Returns a new list on each call, so adding to or removing from it leaves the maps
		/// untouched. Every MapType value below Count must be handled by GetPlayerMapModel, or the
		/// loop throws.
		/// </summary>
		public List<PlayerEntity> GetAllCityEntities(MapType pMapToLook = MapType.Count)
		{
			List<PlayerEntity> re = new List<PlayerEntity>();
			if(pMapToLook==MapType.Count)
			{
				for(int _i = 0;_i<(int)MapType.Count;++_i)
				{
					re.AddRange(GetPlayerMapModel((MapType)_i).entitiesOnMap);
				}
			}else
			{
				re.AddRange(GetPlayerMapModel(pMapToLook).entitiesOnMap);
			}
			return re;
		}
		
		/// <summary>
		/// nextID is incremented before use and passed to the map model with the entity. E.g.
		/// nextID 7 becomes 8 and the entity is added with 8. All five maps share this one counter.
		/// </summary>
		public void AddCityEntity(PlayerEntity pEntity, MapType pTargetedMap)
		{
			++nextID;
			switch(pTargetedMap)
			{
			case MapType.City:cityMapData.Add(pEntity, nextID);break;
			case MapType.Defense:defenseMapData.Add(pEntity, nextID);break;
			case MapType.Manta:MantaMapData.Add(pEntity, nextID);break;
			case MapType.Mine:MineMapData.Add(pEntity, nextID);break;
			case MapType.Whale:WhaleMapData.Add(pEntity, nextID);break;
			default:
				break;
			}
		}
		/// <summary>
		/// Removes by reference from the named map only; the same entity on another map stays where
		/// it is.
		/// </summary>
		public void RemoveCityEntity(PlayerEntity pEntity, MapType pTargetedMap)
		{
			switch(pTargetedMap)
			{
			case MapType.City:cityMapData.entitiesOnMap.Remove(pEntity);break;
			case MapType.Defense:defenseMapData.entitiesOnMap.Remove(pEntity);break;
			case MapType.Manta:MantaMapData.entitiesOnMap.Remove(pEntity);break;
			case MapType.Mine:MineMapData.entitiesOnMap.Remove(pEntity);break;
			case MapType.Whale:WhaleMapData.entitiesOnMap.Remove(pEntity);break;
			default:
				break;
			}
		}
		
		/// <summary>
		/// Any value outside the five maps, including Count, throws BoomizGameLogicException.
		/// </summary>
		public PlayerMapModel GetPlayerMapModel(MapType pMapType)
		{
			switch(pMapType)
			{
			case MapType.City:return cityMapData;
			case MapType.Defense:return defenseMapData;
			case MapType.Manta:return MantaMapData;
			case MapType.Mine:return MineMapData;
			case MapType.Whale:return WhaleMapData;
			default:
				throw new BoomizGameLogicException(string.Format("Map Type '{0}' unknown", pMapType.ToString()));
			}
		}

		public void Dispose()
		{
			OnAllPlayerDataInitialized_Internal = null;
			OnVirtualCurrencyChanged_Internal = null;
			OnXpChanged_Internal = null;
			onPlayerNameChanged_Internal = null;
		}

		/// <summary>
		/// Re-runs localization on the current name and re-registers PLAYER_NAME.
		/// OnPlayerNameChanged is raised only if the text actually changed.
		/// </summary>
		public void ForcePlayerNameLocalization()
		{
			string tmpPN = PlayerName;
			PlayerName = BrareLix.Lang.LocalizationManager.ToLocalized(PlayerName);
			LocalizationManager.SetLocalizationKey("PLAYER_NAME", PlayerName);
			if(tmpPN!=PlayerName && onPlayerNameChanged_Internal!=null)
			{
				onPlayerNameChanged_Internal();
			}
		}
	}

	/// <summary>
	/// Serializable so JsonUtility can fill it from "missile_data" or "power_data"; Attacks and
	/// Defenses hold id strings, and Infos holds a level per id.
	/// </summary>
	[Serializable]
	public class PlayerFightEntitiesModel
	{
		public List<FightEntityInfo> Infos;
		public List<string> Attacks;
		public List<string> Defenses;
		public string Upgrading;

		public PlayerFightEntitiesModel()
		{
			Infos = new List<FightEntityInfo>();
			Attacks = new List<string>();
			Defenses = new List<string>();
		}

		/// <summary>
		/// An id with no Infos entry reports level 1.
		/// </summary>
		public int GetFightEntityUpgradeLvl(string pFightEntityId)
		{
			FightEntityInfo fei = Infos.Find(m => m.Id == pFightEntityId);

			if (fei != null)
			{
				return fei.Lvl;
			}

			return 1;
		}

		/// <summary>
		/// Adds an id only if it is absent; an existing entry keeps its level, and pLevel is
		/// ignored.
		/// </summary>
		public void AddFightEntity(string pFightEntityId, int pLevel)
		{
			FightEntityInfo fei = Infos.Find(m => m.Id == pFightEntityId);

			if (fei == null)
			{
				fei = new FightEntityInfo() { Id = pFightEntityId, Lvl = pLevel };
				Infos.Add(fei);
			}
		}

		/// <summary>
		/// A missing id is created at level 1 and then raised to 2, one above the level 1 that
		/// GetFightEntityUpgradeLvl reported for it. An existing level 3 becomes 4.
		/// </summary>
		public void UpgradeFightEntity(string pFightEntityId)
		{
			FightEntityInfo fei = Infos.Find(m => m.Id == pFightEntityId);

			if (fei == null)
			{
				fei = new FightEntityInfo() { Id = pFightEntityId, Lvl = 1 };
				Infos.Add(fei);
			}

			fei.Lvl++;
		}
	}

	[Serializable]
	public class FightEntityInfo
	{
		public string Id;
		public int Lvl;
	}
}
