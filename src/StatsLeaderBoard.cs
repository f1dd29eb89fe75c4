/// <summary>
/// Serializable shapes for player statistics: for each player id, named statistic values, each with
/// a version number.
/// </summary>
[System.Serializable]
public class StatsLeaderBoard 
{
    public StatLeaderBoard[] playerStatistics;
}

[System.Serializable]
public class StatLeaderBoard
{

  public string PlayFabId = string.Empty;
  public StatisticLeaderBoardValue[] Statistics;

}

[System.Serializable]
public class StatisticLeaderBoardValue
{

  public string StatisticName;
  public int Value;
  public uint Version;

}
