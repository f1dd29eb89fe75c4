// What a missile effect does to the enemy missiles it touches (MissileEffect.DoInteractionOn).
public enum MissileEffectType
{
    Glouton,
    Magnet,
    BlackHat,
    BlackHole,
    DustBin
}
