namespace BrareLix.Model
{
    // Phase of a fight. The order is compared (PhotonFight): the states before the countdown come first,
    // Fight closes the fighting states and the end states come last.
    public enum FightState
    {
        Initializing,
        MenuStartFight,
        ReadyToStart,
        CountDown,
        Start,
        Running,
        Cinematic,
        Fight,
        WaitingForResponse,
        Over,
        Exit
    }
}
