/*
 * Launches the app once and checks that each dependency service resolves to its Android type, that
 * the ads manager is registered as the rewarded video listener, and that an audio player built
 * from a 10 ms silent WAV has written its sound to a file.
 */
using System.IO;
using Android.Gms.Ads;
using Android.Gms.Common;
using NumbersAndCards.DependencyServices;
using NumbersAndCards.Droid.DependencyImpl;
using Xunit;

namespace NumbersAndCards.Tests
{
    public class StartTests
    {
        [Fact]
        public void LaunchingMainActivityInitializesEveryServiceWithIt()
        {
            TestApp.Launch();

            Assert.IsType<AccountManager>(TestApp.Get<IAccountManager>());
            Assert.IsType<AchievementsManager>(TestApp.Get<IAchievementsManager>());
            Assert.IsType<LeaderboardManager>(TestApp.Get<ILeaderboardManager>());
            Assert.IsType<InAppBillingManager>(TestApp.Get<IInAppBillingManager>());
            Assert.IsType<AndroidAppVersion>(TestApp.Get<IAppVersion>());
            Assert.IsType<AndroidScreenLocationFetcher>(TestApp.Get<IScreenLocationFetcher>());
            var ads = Assert.IsType<AdsManager>(TestApp.Get<IAdsManager>());
            var audio = Assert.IsType<AudioManager>(TestApp.Get<IAudioManager>());

            Assert.Equal("YOUR_ADMOB_APP_ID", MobileAds.ApplicationCode);
            // Rewarded video callbacks reach the ads manager because it is set as the listener on
            // the shared ad object.
            Assert.Same(ads, PlayServices.RewardedVideoAd.RewardedVideoAdListener);
            var player = (AudioPlayer)audio.AddAudioPlayer(1, TestApp.Wav(10), false);
            Assert.True(File.Exists(player.FileSoundPath));
            Assert.IsType<AndroidUtilsManager>(TestApp.Get<IAppUtils>());
        }
    }
}
