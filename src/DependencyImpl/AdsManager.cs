/*
 * Shows rewarded video ads through the Google Mobile Ads SDK and passes the outcome on as events.
 * ShowAds only starts a load. This class is registered as the ad's listener, so it shows the ad
 * once OnRewardedVideoAdLoaded fires, tracks whether an ad is on screen, and raises AdRewarded,
 * AdFailed or AdClosed. The OnActivity methods pass the host activity's lifecycle on to the ad,
 * and Initialize must run first to create the ad instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android.App;
using Android.Gms.Ads;
using Android.Gms.Ads.Reward;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using NumbersAndCards.DependencyServices;
using Xamarin.Forms;

[assembly: Dependency(typeof(NumbersAndCards.Droid.DependencyImpl.AdsManager))]
namespace NumbersAndCards.Droid.DependencyImpl
{
    public class AdsManager : Java.Lang.Object, IAdsManager, IRewardedVideoAdListener
    {
        private const string DEBUG_ADS = "ca-app-pub-3940256099942544/5224354917";
        private const string PRODUCTION_ADS = "YOUR_REWARDED_AD_UNIT_ID";

        private Activity activity;
        private IRewardedVideoAd rewardedVideo;
        /// <summary>
        /// Set when the ad opens and cleared when it closes or fails to load. It keeps a later load
        /// from showing over an open ad, and it limits pause and resume to an ad that is on screen.
        /// </summary>
        private bool isAdsShowing = false;

        public event EventHandler<int> AdRewarded;
        public event EventHandler AdFailed;
        public event EventHandler AdClosed;

        public void Initialize(Activity activity)
        {
            this.activity = activity;

            MobileAds.Initialize(this.activity, activity.Resources.GetString(Resource.String.app_id));
            rewardedVideo = MobileAds.GetRewardedVideoAdInstance(this.activity);
            // Registering this object routes every SDK callback below to this class.
            rewardedVideo.RewardedVideoAdListener = this;
        }

        public void ShowAds()
        {
            rewardedVideo.LoadAd(PRODUCTION_ADS, new AdRequest.Builder().Build());

            Analytics.TrackEvent("ADS", new Dictionary<string, string> { { "ACTION", "Show" } });
        }

        public void OnRewarded(IRewardItem reward)
        {
            // Subscribers receive the reward amount reported by the SDK.
            AdRewarded?.Invoke(this, reward.Amount);

            Analytics.TrackEvent("ADS", new Dictionary<string, string> { { "ACTION", "Rewarded" } });
        }

        public void OnRewardedVideoAdClosed()
        {
            this.isAdsShowing = false;
            AdClosed?.Invoke(this, EventArgs.Empty);
        }

        public void OnRewardedVideoAdFailedToLoad(int errorCode)
        {
            this.isAdsShowing = false;
            AdFailed?.Invoke(this, EventArgs.Empty);

            Analytics.TrackEvent("ADS", new Dictionary<string, string> { { "ACTION", "Load fail" } });
        }

        public void OnRewardedVideoAdLeftApplication()
        {
            
        }

        public void OnRewardedVideoAdLoaded()
        {
            if (isAdsShowing)
                return;

            rewardedVideo?.Show();
        }

        public void OnRewardedVideoAdOpened()
        {
            this.isAdsShowing = true;
        }

        public void OnRewardedVideoCompleted()
        {
            
        }

        public void OnRewardedVideoStarted()
        {

        }

        public void OnActivityStart()
        {
            if (isAdsShowing == false)
                return;

            // Pause and resume are skipped unless an ad is both open and loaded.
            if (rewardedVideo?.IsLoaded != true)
                return;

            rewardedVideo?.Resume(this.activity);
        }

        public void OnActivityStop()
        {
            if (isAdsShowing == false)
                return;

            if (rewardedVideo?.IsLoaded != true)
                return;

            rewardedVideo?.Pause(this.activity);
        }

        public void OnActivityDestroyed()
        {
            // No isAdsShowing check here, so the ad instance is torn down whenever the activity is
            // destroyed.
            rewardedVideo?.Destroy(this.activity);
        }
    }
}
