/*
 * Hosts the game on Android: OnCreate starts Xamarin.Forms, then fetches the services registered
 * behind the shared interfaces, casts each to its Android class and initializes it, most of them
 * with this activity. Forms.Init comes first so that the DependencyService lookups can find the
 * registered implementations. Three services are kept in fields so that the start, stop, destroy
 * and activity-result callbacks can be forwarded to them, which relies on OnCreate having filled
 * those fields. When NeedKillActivity is set, destroying the activity also ends the process.
 */
using Android.App;
using Android.Content;
using Android.OS;
using NumbersAndCards.DependencyServices;
using NumbersAndCards.Droid.DependencyImpl;
using Xamarin.Forms;

namespace NumbersAndCards.Droid
{
    /// <summary>
    /// Starts the app: initializes Xamarin.Forms and the platform services with this activity, and
    /// forwards its lifecycle and results to the services that follow them.
    /// </summary>
    public class MainActivity : Activity
    {
        private AccountManager accountManager;
        private AdsManager adsManager;
        private AudioManager audioManager;

        /// <summary>
        /// Set by ExitApp: the process ends when the activity is destroyed.
        /// </summary>
        public bool NeedKillActivity { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Forms.Init(this, savedInstanceState);

            // The as casts give null when another implementation is registered, and the Initialize
            // calls below would then throw.
            this.accountManager = DependencyService.Get<IAccountManager>() as AccountManager;
            this.adsManager = DependencyService.Get<IAdsManager>() as AdsManager;
            this.audioManager = DependencyService.Get<IAudioManager>() as AudioManager;

            this.accountManager.Initialize(this);
            (DependencyService.Get<IAchievementsManager>() as AchievementsManager).Initialize(this);
            (DependencyService.Get<ILeaderboardManager>() as LeaderboardManager).Initialize(this);
            this.adsManager.Initialize(this);
            (DependencyService.Get<IAppUtils>() as AndroidUtilsManager).Initialize(this);
            this.audioManager.Initialize();
        }

        protected override void OnStart()
        {
            base.OnStart();
            this.accountManager.OnActivityStarted();
            this.adsManager.OnActivityStart();
        }

        protected override void OnStop()
        {
            base.OnStop();
            this.accountManager.OnActivityStopped();
            this.adsManager.OnActivityStop();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            this.accountManager.OnActivityDestroyed();
            this.adsManager.OnActivityDestroyed();
            this.audioManager.Release();

            if (this.NeedKillActivity)
            {
                // Ends the whole app process, only after base.OnDestroy and the service shutdowns
                // above have run.
                Process.KillProcess(Process.MyPid());
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Every request code is passed on unfiltered, so results of screens the account
            // manager started, such as sign-in, reach it here.
            this.accountManager.OnActivityResult(requestCode, resultCode, data);
        }
    }
}
