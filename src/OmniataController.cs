/*
 * Wraps the Omniata analytics SDK behind IAnalyticsController. The constructor stores the API key
 * and user id, along with the organisation and log level read from the SDK instance. Connect later
 * passes all of these to appDidLaunch. Every event method builds a string dictionary and stamps it
 * with the lowercased build type before handing it to the SDK.
 */
using System.Collections.Generic;

public class OmniataController : IAnalyticsController
{
	#region Constants & Read-Only
	public static string EVENT_TYPE_OM_UPDATE_USER = "om_update_user";
	public static string BUILD_TYPE = "build_type";
	#endregion

	#region Private Fields

	private string _api_key;
	private string _uid;
	private string _organisation;
	private OmniataSDK.Omniata.LogLevel _logLvl;

	#endregion

	public OmniataController(string pApiKey, string pUid)
	{
		Initialize(pApiKey, pUid);
	}
	public void Connect()
	{
		Dictionary<string, string> userVars = new Dictionary<string, string>();
		// The build type is sent as a user variable at launch, in lowercase to match the value
		// stamped on each event.
		userVars[BUILD_TYPE] = BrareLix.Controller.GameController.CustomConfig.TypeOfBuild.ToString().ToLower();
		OmniataSDK.Omniata.Instance.appDidLaunch(this._api_key, this._uid, this._organisation, this._logLvl, userVars);
	}

	public void Initialize(string pApiKey, string pUid)
	{
		this._api_key = pApiKey;
		this._uid = pUid;

		this._organisation = OmniataSDK.Omniata.Instance.ORG;
		this._logLvl = OmniataSDK.Omniata.Instance.LOGLEVEL;
		CustomDebug.Log("uid: " + _uid + " | organisation: " + _organisation);
	}

	public void LogMsg(string pMsg)
	{
		OmniataSDK.Omniata.Instance.LogOm(pMsg);
	}

	/// <summary>
	/// Track Revenue, params are alternating key and value strings
	/// </summary>
	/// <param name="pValue"></param>
	/// <param name="pParams"></param>
	public void TrackRevenueEvent(double pValue, string pCurrencyCode = "EUR", params string[] pParams)
	{
		var infos = new Dictionary<string, string>();
		// Pairs are read two at a time; with an odd count, the last key has no value and is
		// skipped. For example, ("item", "sword", "store", "main") gives {item: sword, store:
		// main}.
		for (int i = 0; i < pParams.Length - 1; i += 2)
		{
			infos[pParams[i]] = pParams[i + 1];
		}
		// Set after the caller's pairs, so it overrides any caller-supplied build_type key.
		infos[BUILD_TYPE] = BrareLix.Controller.GameController.CustomConfig.TypeOfBuild.ToString().ToLower();
		OmniataSDK.Omniata.Instance.TrackOmRevenue(pValue, pCurrencyCode, infos);
	}

	/// <summary>
	/// Track custom event, params are alternating key and value strings
	/// </summary>
	/// <param name="pEventName"></param>
	/// <param name="pDescription"></param>
	/// <param name="pValue"></param>
	/// <param name="pParams"></param>
	public void TrackCustomEvent(string pEventName, string pDescription, object pValue, params string[] pParams)
	{
		var infos = new Dictionary<string, string>();
		// The description becomes a key with pValue's text as its value; a pair below with the
		// same key replaces it.
		infos[pDescription] = pValue.ToString();

		for (int i = 0; i < pParams.Length - 1; i += 2)
		{
			infos[pParams[i]] = pParams[i + 1];
		}
		infos[BUILD_TYPE] = BrareLix.Controller.GameController.CustomConfig.TypeOfBuild.ToString().ToLower();
		OmniataSDK.Omniata.Instance.TrackOm(pEventName, infos);
	}

	/// <summary>
	/// Update the user data
	/// </summary>
	/// <param name="pDescription"></param>
	/// <param name="pValue"></param>
	public void UpdateUserData(string pDescription, object pValue)
	{
		// The key is lowercased, given a cuf_ prefix unless it already starts with one, and
		// wrapped in user_vars[...]. So "Level" becomes "user_vars[cuf_level]", and "CUF_gold"
		// keeps its prefix as "user_vars[cuf_gold]".
		pDescription = pDescription.ToLower();

		if (pDescription.IndexOf("cuf_") != 0)
		{
			pDescription = "cuf_" + pDescription;
		}

		pDescription = string.Format("user_vars[{0}]", pDescription);
		// Sent as a custom event named om_update_user carrying that single key and value.
		TrackCustomEvent(EVENT_TYPE_OM_UPDATE_USER, pDescription, pValue);
	}
}
