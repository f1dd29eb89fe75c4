using Ads;
using BrareLix.Model;
using System;
using System.Collections.Generic;

namespace BrareLix.Controller
{
    /// <summary>
    /// Rewarded videos of the theatre: starts the ad network for the player, shows a video on demand and,
    /// once it has been watched, picks its rewards from the "Theater_Rewards" table (AdRewardData).
    /// </summary>
    public class AdController : IDisposable
    {
        private readonly RewardedVideoNetwork _network;
        private readonly AdRewardData _rewardData;

        public event Action OnVideoAborded;
        public event Action<List<CostAndReward>> OnVideoFinished;
        public event Action OnAdLoading;
        public event Action OnErrorReceived;
        public event Action OnAdNotAvailable;

        public bool IsInitialized
        {
            get { return _network.IsStarted; }
        }

        public AdController(string pPlayFabId, string pAppId, string pRewardsCsvText)
        {
            _rewardData = new AdRewardData(pRewardsCsvText);
            _network = new RewardedVideoNetwork();
            _network.Start(pAppId, pPlayFabId);
        }

        public void ShowVideo()
        {
            if (!IsInitialized)
            {
                if (OnErrorReceived != null) OnErrorReceived();
                return;
            }

            if (OnAdLoading != null) OnAdLoading();

            if (!_network.IsVideoAvailable())
            {
                if (OnAdNotAvailable != null) OnAdNotAvailable();
                return;
            }

            _network.PlayVideo(onVideoDone);
        }

        private void onVideoDone(VideoResult pResult)
        {
            switch (pResult)
            {
                case VideoResult.Finished:
                    if (OnVideoFinished != null) OnVideoFinished(_rewardData.GetRandomReward());
                    break;
                case VideoResult.Aborted:
                    if (OnVideoAborded != null) OnVideoAborded();
                    break;
                default:
                    if (OnErrorReceived != null) OnErrorReceived();
                    break;
            }
        }

        /// <summary>
        /// The ads watched at pTimestamp (ticks) are counted again from the start of the next day (ticks).
        /// </summary>
        public long GetDateOfReset(long pTimestamp)
        {
            return new DateTime(pTimestamp).Date.AddDays(1).Ticks;
        }

        public void Dispose()
        {
            _network.Stop();
            OnVideoAborded = null;
            OnVideoFinished = null;
            OnAdLoading = null;
            OnErrorReceived = null;
            OnAdNotAvailable = null;
        }
    }
}
