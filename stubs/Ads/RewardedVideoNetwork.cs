// Stand-in for the rewarded-video ad network SDK behind BrareLix.Controller.AdController (the project's code
// names no SDK type). It starts with an app id and a user id, plays each requested video to its end at
// once, as a viewer who watches it through, and logs what it was asked. No ad is shown, nothing is paid.
using System;
using UnityEngine;

namespace Ads
{
    public enum VideoResult { Finished, Aborted, Error }

    public class RewardedVideoNetwork
    {
        public bool IsStarted { get; private set; }

        public void Start(string pAppId, string pUserId)
        {
            IsStarted = !string.IsNullOrEmpty(pAppId) && !string.IsNullOrEmpty(pUserId);
            Debug.Log("[Ads] start app " + pAppId + " for user " + pUserId + (IsStarted ? "" : ": refused"));
        }

        public bool IsVideoAvailable()
        {
            return IsStarted;
        }

        public void PlayVideo(Action<VideoResult> pOnDone)
        {
            Debug.Log("[Ads] play a rewarded video");
            pOnDone(IsStarted ? VideoResult.Finished : VideoResult.Error);
        }

        public void Stop()
        {
            Debug.Log("[Ads] stop");
            IsStarted = false;
        }
    }
}
