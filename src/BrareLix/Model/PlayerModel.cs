/*
 * Describes the player-side model contracts: owners of city entities looked up by map, owners of
 * fight entities with capacities and a readiness check, and owners of virtual currencies with
 * crediting, storage-capacity and cost checks. The structs and enums beside them carry
 * fight-entity change data, current and maximum currency levels, and why a fight can't start.
 */
namespace BrareLix.Model
{
    using System.Collections.Generic;


    using UnityEngine;

    [System.Serializable]
    public struct PlayerFightEntityChangedArgs
    {
        public bool IsInAttack;
        public FightEntityType FightEntityType;
    }

    /// <summary>
    /// A struct, so a value read from a dictionary is a copy; changing Current or Max needs the
    /// whole value written back.
    /// </summary>
    public struct CurrencyCurrentMax
    {
        public int Current;
        public int Max;
    }

    public enum FightEntityType
    {
        None,
        Missile,
        Power
    }

    public enum CanFightResult
    {
        Ok,
        AttackMissing,
        DefenseMissing,
    }

    /// <summary>
    /// Flags, so Attack 1 and Defense 2 combine to 3 for both sides.
    /// </summary>
    [System.Flags]
    public enum FightSide { Attack = 1, Defense = 2 }

    public interface ICityEntitiesOwner
    {
        /// <summary>
        /// Each lookup has an int and a string overload, both defaulting the map to MapType.Count.
        /// </summary>
        PlayerEntity GetCityEntity(int pID, MapType pMapToLook = MapType.Count);
        PlayerEntity GetCityEntity(string pGameDefinitionID, MapType pMapToLook = MapType.Count);
        List<PlayerEntity> GetCityEntities(int pID, MapType pMapToLook = MapType.Count);
        List<PlayerEntity> GetCityEntities(string pGameDefinitionID, MapType pMapToLook = MapType.Count);

        List<PlayerEntity> GetAllCityEntities(MapType pMapToLook = MapType.Count);

        void AddCityEntity(PlayerEntity pEntity, MapType pTargetedMap);
        void RemoveCityEntity(PlayerEntity pEntity, MapType pTargetedMap);

        PlayerMapModel GetPlayerMapModel(MapType pMapType);
    }

    public interface IFightEntitiesOwner
    {
        Dictionary<FightEntityType, PlayerFightEntitiesModel> FightEntityData { get; }

        int GetFightEntityMaxCapacity(FightEntityType pFightEntityType, bool pIsAttack);
        CanFightResult CanFight();
    }

    /// <summary>
    /// Each storage-capacity and cost operation comes in a single form and a list form.
    /// </summary>
    public interface IVirtualCurrenciesOwner
    {
        Dictionary<string, CurrencyCurrentMax> VirtualCurrency { get; }

        event System.Action OnVirtualCurrencyChanged;

        void SetVirtualCurrencyData(Dictionary<string, int> pVirtualCurrencies);

        List<CostAndReward> CreditRewards(List<CostAndReward> pRewards);

        bool AreMaxStorageCapacitiesReached(List<CostAndReward> pRewardsToCheck);
        bool IsMaxStorageCapacityReached(CostAndReward pReward);

        bool HasCosts(List<CostAndReward> pCosts);
        bool HasCost(CostAndReward pCost);

        void PayCosts(List<CostAndReward> pCosts);
        void PayCost(CostAndReward pCost);
    }
}
