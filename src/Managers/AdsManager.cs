/*
 * Wraps AdMobAds behind a lazily created singleton and adds the game's rules around it. It pauses
 * time and music while an ad is open, routes rewarded-video results back to the dialog that asked
 * for the video, and limits interstitials by player status, level and cooldown. ShowVideo must
 * record the request source before the AdMob callbacks fire, because OnVideoAdRewarded and
 * OnVideoAdClosed read that shared field to pick the dialog.
 */
namespace Titan.Managers
{
	using Titan.Ads;
	using Titan.DialogStates;
	using UnityEngine;

	public class AdsManager
	{
		public enum VideoRequestSource { watchVideo, saveMe }

		private static AdsManager instance = null;
		private readonly AdMobAds adMobAds;
		/// <summary>
		/// Only ShowVideo sets this; before the first ShowVideo call it holds the enum default,
		/// watchVideo.
		/// </summary>
		private VideoRequestSource videoRequestSource;

		/// <summary>
		/// MinValue makes the first cooldown check pass, since the elapsed time is then far above
		/// any cooldown.
		/// </summary>
		private System.DateTime timeOfLastInterstitialDisplay = System.DateTime.MinValue;

		public static AdsManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new AdsManager();
				}

				return instance;
			}
		}

		private AdsManager()
		{
			this.adMobAds = new AdMobAds();
		}

		public void Initialize()
		{
			this.adMobAds.Initialize();
		}

		public bool IsInterstitialAvailable()
		{
			return this.adMobAds.IsInterstitialAvailable();
		}

		public void OnAdOppening()
		{
			// A timeScale of 0 stops scaled-time gameplay while the ad is shown. OnAdClosed always
			// sets it back to 1, not to whatever value it held before.
			Time.timeScale = 0f;
			AudioManager.Instance.PauseMusic();
		}

		public void OnAdClosed()
		{
			Time.timeScale = 1f;
			AudioManager.Instance.ResumeMusic();
		}

		public void OnVideoAdRewarded()
		{
			AnalyticsManager.Instance.Log_video_watched(videoRequestSource);

			switch(videoRequestSource)
			{
				case VideoRequestSource.saveMe:
				DialogState_SaveMe.OnVideoAdRewarded();
				break;

				case VideoRequestSource.watchVideo:
				DialogState_WatchVideo.OnVideoAdRewarded();
				break;
			}
		}

		public void OnVideoAdClosed()
		{
			OnAdClosed();

			switch(videoRequestSource)
			{
				case VideoRequestSource.saveMe:
				DialogState_SaveMe.OnVideoAdClosed();
				break;

				case VideoRequestSource.watchVideo:
				break;
			}
		}

		public bool IsVideoAvailable()
		{
			// In the editor this always reports true, whatever AdMob holds.
			if(BuildInfo.IsEditor())
			{
				return true;
			}

			return this.adMobAds.IsVideoAvailable(); 
		}

		public void ShowVideo(VideoRequestSource requestSource)
		{
			videoRequestSource = requestSource;
			this.adMobAds.ShowVideo();
		}

		public void TryToSmartlyShowInterstitial()
		{
			if(PlayerManager.Instance.CurrentPlayer.IsPayingUser ||
				(GameManager.Instance.IsDialogActive && GameManager.Instance.CurrentDialogState.thisDialogStateEnum ==
					DialogStateEnum.DialogState_RateThisApp))
			{
				
				return;
			}

			if(!LevelManager.Instance.IsBreakoutMode &&
			   LevelManager.Instance.CurrentLevelId < RemoteConfig.Instance.values.interstitial_level_treshold)
			{
				// Do not try to show interstitials below the configured level threshold
				return;
			}

			// With a 120 second cooldown and the last interstitial shown 90 seconds ago, nothing
			// happens; at 121 seconds, if AdMob reports one available, the timestamp is updated
			// and the ad is shown. The timestamp changes only here, so calling ShowInterstitial
			// directly neither checks nor resets the cooldown.
			if((System.DateTime.Now - timeOfLastInterstitialDisplay).TotalSeconds > RemoteConfig.Instance.values.interstitial_cooldown_seconds &&
				IsInterstitialAvailable())
			{
				timeOfLastInterstitialDisplay = System.DateTime.Now;
				ShowInterstitial();
			}
		}

		public void ShowInterstitial()
		{
			this.adMobAds.ShowInterstitial();
		}

		public void TryToRequestVideoAd()
		{
			adMobAds.TryToRequestVideoAd();
		}
	}
}
