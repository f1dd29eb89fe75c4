// Stand-in for the Omniata analytics SDK for Unity (OmniataSDK.Omniata): the SDK's scene object, made on
// first use of Instance. It sends nothing anywhere: it logs each launch, message and event it is asked
// to track.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace OmniataSDK
{
    public class Omniata : MonoBehaviour
    {
        public enum LogLevel { Info }

        static Omniata _instance;

        public static Omniata Instance
        {
            get
            {
                if (_instance == null) _instance = new GameObject("Omniata", typeof(Omniata)).GetComponent<Omniata>();
                return _instance;
            }
        }

        public string ORG = "";
        public LogLevel LOGLEVEL = LogLevel.Info;

        void Awake() { _instance = this; }

        public void appDidLaunch(string pApiKey, string pUserId, string pOrg, LogLevel pLogLevel, Dictionary<string, string> pUserVars)
        {
            Debug.Log("[Omniata] launch of user " + pUserId + describe(pUserVars));
        }

        public void LogOm(string pMessage)
        {
            Debug.Log("[Omniata] " + pMessage);
        }

        public void TrackOm(string pEventType, Dictionary<string, string> pParameters)
        {
            Debug.Log("[Omniata] event " + pEventType + describe(pParameters));
        }

        public void TrackOmRevenue(double pTotal, string pCurrencyCode, Dictionary<string, string> pParameters)
        {
            Debug.Log("[Omniata] revenue " + pTotal + " " + pCurrencyCode + describe(pParameters));
        }

        static string describe(Dictionary<string, string> pValues)
        {
            return pValues == null ? "" : " {" + string.Join(", ", pValues.Select(kv => kv.Key + "=" + kv.Value)) + "}";
        }
    }
}
