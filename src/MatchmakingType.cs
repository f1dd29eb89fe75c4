// How Matchmaking finds the opponent: a ranked room of a near rank, or the private room of a friendly duel.
public enum MatchmakingType
{
    Ranked,
    FriendlyDuel
}
