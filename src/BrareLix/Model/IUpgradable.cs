/*
 * Anything the player upgrades on a timer: a building on a map, a missile or a power.
 */
using System.Collections.Generic;
using BrareLix.Controller;

namespace BrareLix.Model
{
    public interface IUpgradable
    {
        List<UpgradeInfo> GetUpgradeInfos(InitializationControllerListener pController);
        string GetLocalizedName();
        string GetId();
        string GetBuildingName();
        string GetUpgradeAction();
        string GetUpgradingTimeAction();
        string GetUpgradeStartSound();
        string GetUpgradeOverSound();
    }
}
