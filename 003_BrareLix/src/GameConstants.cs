using BrareLix.Core;
using BrareLix.Model;

// Names and numbers shared by the screens.
public static class GameConstants
{
    public const long NbOfTicksInOneSecond = TimeProvider.TICKS_IN_SECOND;
    public const string CUT_ACTION_ID = EntityAction.ACTION_NAME_CUT;
    public const string BUNDLE_SCREENS = "screens";
    public const string BUNDLE_HUD = "hud";
    public const string CURRENCY_ICON_STEM = "Currency_Icon_";
}
