/*
 * Carries player state in PlayFab client types: user data records, statistics, inventory items and
 * currency amounts by key.
 */
using System;
using System.Collections.Generic;
using PlayFab.ClientModels;

[Serializable]
public class CmdResultSync
{
    public Dictionary<string, UserDataRecord> UserData;
    public List<StatisticValue> Stats;
    public List<ItemInstance> Inventory;
    public Dictionary<string, int> VirtualCurrency;
}
