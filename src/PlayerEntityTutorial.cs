// Buildings placed on the islands of the scripted tutorial fights.
public enum PlayerEntityTutorial
{
    Missile_launcher,
    Target,
    Emp_tower,
    Bunker,
    Local_shield,
    Rock
}
