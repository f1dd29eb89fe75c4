/*
 * Fixed keys: the cut action's id, the screens and hud bundle names and a currency icon stem.
 */
using BrareLix.Model;

// Names shared by the screens.
public static class GameConstants
{
    public const string CUT_ACTION_ID = EntityAction.ACTION_NAME_CUT;
    public const string BUNDLE_SCREENS = "screens";
    public const string BUNDLE_HUD = "hud";
    public const string CURRENCY_ICON_STEM = "Currency_Icon_";
}
