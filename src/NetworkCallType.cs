// Kind of a queued server call: NetworkCalls merges PlayerStats and UserData calls and runs each type with its own request.
public enum NetworkCallType
{
    ScriptCall,
    Sync,
    PayCurrency,
    RewardCurrency,
    UserData,
    PlayerStats,
    PurchaseAndConsumeItem,
    ConsumeItem
}

// Critical calls are never merged: they go to the call stack at once.
public enum NetworkCallPriority
{
    Normal,
    Critical
}
