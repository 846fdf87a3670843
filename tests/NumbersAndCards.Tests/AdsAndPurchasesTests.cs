using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Gms.Common;
using NumbersAndCards.DependencyServices;
using NumbersAndCards.Models;
using Plugin.InAppBilling;
using Xamarin.Essentials;
using Xunit;

namespace NumbersAndCards.Tests
{
    public class AdsAndPurchasesTests
    {
        /// <summary>
        /// Each ad event is recorded as a string when raised, so a test can compare the full
        /// sequence, including the reward amount.
        /// </summary>
        private static List<string> Follow(IAdsManager ads)
        {
            var events = new List<string>();
            ads.AdRewarded += (s, amount) => events.Add("rewarded " + amount);
            ads.AdFailed += (s, e) => events.Add("failed");
            ads.AdClosed += (s, e) => events.Add("closed");
            return events;
        }

        [Fact]
        public void AWatchedAdRewardsAndPausesWhileTheActivityIsStopped()
        {
            var host = TestApp.Launch();
            PlayServices.RewardAmount = 25;
            var ads = TestApp.Get<IAdsManager>();
            var events = Follow(ads);
            var ad = PlayServices.RewardedVideoAd;

            ads.ShowAds();
            Assert.True(ad.IsShowing);
            Assert.Equal("YOUR_REWARDED_AD_UNIT_ID", ad.AdUnitId);
            // A second ShowAds while the ad is showing does not show it again, so TimesShown stays
            // 1.
            ads.ShowAds();
            Assert.Equal(1, ad.TimesShown);

            // Stopping the host pauses the ad, restarting it resumes the ad, and finishing it
            // destroys the ad.
            host.Stop();
            Assert.True(ad.IsPaused);
            host.Restart();
            Assert.False(ad.IsPaused);

            ad.End(true);
            Assert.Equal(new[] { "rewarded 25", "closed" }, events);

            ads.ShowAds();
            ad.End(false);
            Assert.Equal(new[] { "rewarded 25", "closed", "closed" }, events);

            host.Finish();
            Assert.True(ad.IsDestroyed);
        }

        [Fact]
        public void AnAdThatCannotLoadFails()
        {
            TestApp.Launch();
            // The network is turned off before the first ShowAds, so the ad cannot load. The only
            // event is AdFailed.
            Connectivity.NetworkAccess = NetworkAccess.None;
            var ads = TestApp.Get<IAdsManager>();
            var events = Follow(ads);

            ads.ShowAds();

            Assert.Equal(new[] { "failed" }, events);
            Assert.False(PlayServices.RewardedVideoAd.IsShowing);
        }

        [Fact]
        public async Task TheUnpaidStoreRefusesPurchases()
        {
            TestApp.Launch();
            var billing = TestApp.Get<IInAppBillingManager>();

            // PaymentsApproved is left false, so the purchase fails. The product list still holds
            // all three products in this order, none of them bought.
            Assert.False(await billing.Purchase(InAppBillingPurchases.REMOVE_AD));
            var purchases = await billing.GetPurchases();
            Assert.Equal(new[] { InAppBillingPurchases.DOUBLE_MONEY, InAppBillingPurchases.DOUBLE_EXP, InAppBillingPurchases.REMOVE_AD }, purchases.Select(x => x.Purchase));
            Assert.All(purchases, x => Assert.False(x.IsBought));

            // Offline, the product list comes back empty and a purchase gives false.
            Connectivity.NetworkAccess = NetworkAccess.None;
            Assert.Empty(await billing.GetPurchases());
            Assert.False(await billing.Purchase(InAppBillingPurchases.REMOVE_AD));
        }

        [Fact]
        public async Task APaymentThatTheTestApprovesIsOwned()
        {
            TestApp.Launch();
            // Approval is set before the manager buys, and the bought product then shows as the
            // only one owned.
            CrossInAppBilling.PaymentsApproved = true;
            var billing = TestApp.Get<IInAppBillingManager>();

            Assert.True(await billing.Purchase(InAppBillingPurchases.REMOVE_AD));

            var bought = (await billing.GetPurchases()).Where(x => x.IsBought).Select(x => x.Purchase);
            Assert.Equal(new[] { InAppBillingPurchases.REMOVE_AD }, bought);
        }
    }
}
