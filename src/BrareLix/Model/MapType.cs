/*
 * The player's five maps, in the order the map loops (0..Count-1) walk them. Count is the number
 * of maps, not a map.
 */
namespace BrareLix.Model
{
    public enum MapType
    {
        City,
        Defense,
        Manta,
        Mine,
        Whale,
        Count
    }
}
