/*
 * Kinds of quest objectives and tutorial steps. Parsed from the quest and tutorial tables' text,
 * so the names are spelled as the tables spell them.
 */
namespace BrareLix.Model
{
    public enum MissionType
    {
        Action,
        Buy,
        ClickOnBuilding,
        ClickOnButton,
        CreatQuest,
        CreateBuilding,
        DestroyBuilding,
        DestroyBuildingWith,
        DestroyMissilesWith,
        Dialog,
        DragMissile,
        HitMissileWith,
        IntercepteMissile,
        SelectMissile,
        SelectPower,
        Send,
        SendStepToAnalytics,
        SetAIContextParameter,
        SlowMissile,
        Tempo,
        UnlockPower,
        UnlockUnity,
        UpgradeBuilding,
        UpgradeMissile,
        UpgradePower,
        WaitForBigWave,
        WaitForFightSceneLoaded,
        WaitForMapSceneLoaded,
        WaitForPowerActivation,
        WaitForStartFight,
        WinFight,
        WinFightWith,
        cut,
        recolt
    }
}
