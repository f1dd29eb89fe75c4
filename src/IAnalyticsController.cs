/// <summary>
/// Contract for an analytics backend that takes an API key and user id, and tracks messages,
/// revenue (EUR by default), custom events and user data.
/// </summary>
public interface IAnalyticsController
{
	void Initialize(string pApiKey, string pUid);
	void Connect();
	void LogMsg(string pMsg);
	void TrackRevenueEvent(double pValue, string pCurrencyCode = "EUR", params string[] pParams);
	void TrackCustomEvent(string pEventName, string pDescription, object pValue, params string[] pParams);
	void UpdateUserData(string pDescription, object pValue);
}
