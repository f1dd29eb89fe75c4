// Game mode of a map queue entry; Count stands for "no mode" (MapQueueEntry.None).
public enum Gamemode
{
    Count
}
