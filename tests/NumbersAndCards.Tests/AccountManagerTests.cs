/*
 * These xUnit tests drive the app's IAccountManager. Before each call, they set PlayServices and
 * Connectivity so that one cause of success or failure applies. Sign-in is checked through the
 * order of the manager's events, its IsSignedIn, IsSigning and AccountSignedName values, and the
 * screens the test host records as opened. Saved data is checked per scope, with each save, load
 * and remove done signed out, offline, and while back-end calls fail. Every test starts with
 * TestApp.Launch and reaches services through TestApp.Get.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Gms.Common;
using NumbersAndCards.DependencyServices;
using Xamarin.Essentials;
using Xunit;

namespace NumbersAndCards.Tests
{
    public class AccountManagerTests
    {
        /// <summary>
        /// Cards and Energy are two SavedData payloads with different shapes. Saving each in its
        /// own scope shows that a scope gives back its own type.
        /// </summary>
        public class Cards : SavedData
        {
            public List<int> Values { get; set; }
        }

        public class Energy : SavedData
        {
            public int Points { get; set; }
        }

        [Fact]
        public async Task SignInOpensTheScreenOnAFreshDeviceAndThenNeedsNoScreen()
        {
            var host = TestApp.Launch();
            PlayServices.PlayerName = "Ada";
            var account = TestApp.Get<IAccountManager>();
            var events = new List<string>();
            account.SigningIn += (s, e) => events.Add("signing");
            account.SignedIn += (s, e) => events.Add("signed in " + account.AccountSignedName);
            account.SignedOut += (s, e) => events.Add("signed out");

            await account.SignIn();
            // The test does not assume both events have been raised when SignIn's task completes.
            // It polls until the second one arrives.
            await TestApp.WaitFor(() => events.Count == 2);

            Assert.Equal(new[] { "signing", "signed in Ada" }, events);
            Assert.Equal(9001, host.OpenedScreens.Single().RequestCode);
            Assert.True(account.IsSignedIn);
            Assert.False(account.IsSigning);

            // Only the last event is checked here. The final Assert.Single on OpenedScreens shows
            // that neither this call nor the one after SignOut opened another screen.
            await account.SignIn();
            Assert.Equal("signed in Ada", events.Last());

            // SignOut is synchronous: the flag, the name and the SignedOut event are all checked
            // right after it returns.
            account.SignOut();
            Assert.False(account.IsSignedIn);
            Assert.Null(account.AccountSignedName);
            Assert.Equal("signed out", events.Last());

            await account.SignIn();
            Assert.Equal("signed in Ada", events.Last());
            Assert.Single(host.OpenedScreens);
        }

        [Fact]
        public async Task SavedDataRoundTripsInEachScope()
        {
            TestApp.Launch();
            var account = await TestApp.SignIn();

            Assert.True(await account.SaveData(AccountManagerSavedDataScopes.Cards, new Cards { Values = new List<int> { 3, 7 } }));
            Assert.True(await account.SaveData(AccountManagerSavedDataScopes.Energy, new Energy { Points = 5 }));

            Assert.Equal(new[] { 3, 7 }, (await account.GetData<Cards>(AccountManagerSavedDataScopes.Cards)).Values);
            Assert.Equal(5, (await account.GetData<Energy>(AccountManagerSavedDataScopes.Energy)).Points);

            // Removing the Cards scope must leave the Energy scope untouched, so the scopes are
            // stored apart.
            Assert.True(await account.RemoveData(AccountManagerSavedDataScopes.Cards));
            Assert.Null(await account.GetData<Cards>(AccountManagerSavedDataScopes.Cards));
            Assert.Equal(5, (await account.GetData<Energy>(AccountManagerSavedDataScopes.Energy)).Points);
        }

        [Fact]
        public async Task SignInFailsWithItsReason()
        {
            TestApp.Launch();
            var account = TestApp.Get<IAccountManager>();
            var reasons = new List<SignInFailReason>();
            account.SignInFail += (s, reason) => reasons.Add(reason);

            // Each of the three calls fails for one cause, and the flag is set back before the
            // next call. In order they give NoInternet, GooglePlayNotAvailable and Other.
            Connectivity.NetworkAccess = NetworkAccess.None;
            await account.SignIn();
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            PlayServices.Available = false;
            await account.SignIn();
            PlayServices.Available = true;
            PlayServices.UserSignsIn = false;
            await account.SignIn();
            // The fail reasons may arrive after SignIn's task completes, so the test waits for all
            // three before comparing them.
            await TestApp.WaitFor(() => reasons.Count == 3);

            Assert.Equal(new[] { SignInFailReason.NoInternet, SignInFailReason.GooglePlayNotAvailable, SignInFailReason.Other }, reasons);
            Assert.False(account.IsSigning);
            Assert.False(account.IsSignedIn);
        }

        [Fact]
        public async Task SavedDataCallsFailWhenSignedOutOfflineOrTheSnapshotDoesNotOpen()
        {
            TestApp.Launch();
            var account = TestApp.Get<IAccountManager>();
            // Before any sign-in, all three calls must give false or null rather than throw.
            var scope = AccountManagerSavedDataScopes.Decks;
            Assert.False(await account.SaveData(scope, new Energy()));
            Assert.Null(await account.GetData<Energy>(scope));
            Assert.False(await account.RemoveData(scope));

            await TestApp.SignIn();
            Connectivity.NetworkAccess = NetworkAccess.None;
            Assert.False(await account.SaveData(scope, new Energy()));
            Assert.Null(await account.GetData<Energy>(scope));
            Assert.False(await account.RemoveData(scope));
            Connectivity.NetworkAccess = NetworkAccess.Internet;

            Assert.True(await account.SaveData(scope, new Energy { Points = 1 }));
            // Three failures are queued for the three calls that follow. The last GetData, made
            // with no failure queued, still reads 1, so the failed save of 2 changed nothing.
            PlayServices.FailNextCalls(7, 7, 7);
            Assert.False(await account.SaveData(scope, new Energy { Points = 2 }));
            Assert.Null(await account.GetData<Energy>(scope));
            Assert.False(await account.RemoveData(scope));
            Assert.Equal(1, (await account.GetData<Energy>(scope)).Points);
        }
    }
}
