/*
 * Serializable shapes for friends' statistics: a list of players, each with a PlayFab id, a
 * display name and named integer stat values with versions.
 */
using System;

[Serializable]
public class StatsFriends
{     
    public StatsFriend[] playerStatistics;

}
[Serializable]
public class StatsFriend
{
    public string PlayFabId = string.Empty;
    public string TitleDisplayName = string.Empty;
    public StatFriendValue[] Statistics;

}  

[Serializable]
public class StatFriendValue
{
     public string StatisticName;     
     public int Value;   
	 public uint Version;    
}
