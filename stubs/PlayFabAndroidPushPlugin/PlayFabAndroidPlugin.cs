// Stand-in for PlayFab's Android push plugin (PlayFab.PlayFabAndroidPlugin and
// PlayFab.PlayFabGoogleCloudMessaging): a device without Google Cloud Messaging. Init logs its sender id
// and reports the service as not ready, so no token is ever issued and no push message arrives.
using UnityEngine;

namespace PlayFab
{
    public static class PlayFabAndroidPlugin
    {
        public static void Init(string pSenderId)
        {
            Debug.Log("[PlayFabAndroidPlugin] Init(" + pSenderId + "): Google Cloud Messaging is not available");
            if (PlayFabGoogleCloudMessaging._RegistrationReadyCallback != null) PlayFabGoogleCloudMessaging._RegistrationReadyCallback(false);
        }

        public static void UpdateRouting(bool pRouteToNotificationArea)
        {
            Debug.Log("[PlayFabAndroidPlugin] UpdateRouting(" + pRouteToNotificationArea + ")");
        }
    }

    public static class PlayFabGoogleCloudMessaging
    {
        public delegate void GCMRegisterReady(bool status);
        public delegate void GCMRegisterComplete(string id, string error);
        public delegate void GCMMessageReceived(string message);

        public static GCMRegisterReady _RegistrationReadyCallback;
        public static GCMRegisterComplete _RegistrationCallback;
        public static GCMMessageReceived _MessageCallback;

        /// <summary>No registration service: answers with no token and an error.</summary>
        public static void GetToken()
        {
            if (_RegistrationCallback != null) _RegistrationCallback(null, "Google Cloud Messaging is not available");
        }
    }
}
