/* Stand-in for the ad network behind AdsManager (Titan.Ads.AdMobAds): a requested video loads at once (and HomeUiController.VideoLoaded says so); an interstitial is loaded at start and again after each show. Showing one plays it to the end at once: the network's callbacks reach AdsManager on the main thread the next frame (found by name, as native callbacks are), and the show is appended to ads.log under persistentDataPath. */
using System;
using System.Reflection;

namespace Titan.Ads
{
	public class AdMobAds
	{
		bool videoLoaded, interstitialLoaded;

		public void Initialize() { interstitialLoaded = true; }

		public bool IsInterstitialAvailable() { return interstitialLoaded; }

		public bool IsVideoAvailable() { return videoLoaded; }

		public void TryToRequestVideoAd() { SetVideoLoaded(true); }

		public void ShowVideo()
		{
			if (!videoLoaded)
				return;
			SetVideoLoaded(false);
			PluginState.Append("ads.log", DateTime.Now.ToString("s") + " rewarded video shown");
			PluginCallbacks.Post(() =>
			{
				CallAdsManager("OnAdOppening");
				CallAdsManager("OnVideoAdRewarded");
				CallAdsManager("OnVideoAdClosed");
			});
		}

		public void ShowInterstitial()
		{
			if (!interstitialLoaded)
				return;
			PluginState.Append("ads.log", DateTime.Now.ToString("s") + " interstitial shown");
			PluginCallbacks.Post(() =>
			{
				CallAdsManager("OnAdOppening");
				CallAdsManager("OnAdClosed");
			});
		}

		void SetVideoLoaded(bool loaded)
		{
			videoLoaded = loaded;
			Type.GetType("Titan.GameStates.HomeUiController, Titan")?.GetProperty("VideoLoaded").SetValue(null, loaded);
		}

		static void CallAdsManager(string method)
		{
			Type adsManager = Type.GetType("Titan.Managers.AdsManager, Titan", true);
			object instance = adsManager.GetProperty("Instance").GetValue(null);
			adsManager.GetMethod(method).Invoke(instance, BindingFlags.DoNotWrapExceptions, null, null, null);
		}
	}
}
