/*
 * Submits scores to a single Google Play Games leaderboard and opens its screen for the signed-in
 * player, registered with DependencyService. Initialize must run first with the hosting Activity.
 * It also fetches the account manager from DependencyService and casts it to the Android
 * AccountManager, so both public methods return false until that manager reports a signed-in
 * account. Each Play Games task is bridged to async code through a GoogleTaskImplementation
 * registered as both the failure and the success listener. The awaited outcome decides what is
 * reported to App Center.
 */
using Android.App;
using Android.Gms.Common.Apis;
using Android.Gms.Tasks;
using Java.Lang;
using NumbersAndCards.DependencyServices;
using NumbersAndCards.Droid.DependencyImpl;
using NumbersAndCards.Droid.Utils;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

[assembly: Dependency(typeof(LeaderboardManager))]
namespace NumbersAndCards.Droid.DependencyImpl
{
    public class LeaderboardManager : Java.Lang.Object, ILeaderboardManager
    {
        private const int ERR_CLIENT_RECONNECTED_REQUEST = 26502;
        private const int RC_LEADERBOARD_UI = 9004;
        private const string LEADERBOARD_ID = "YOUR_LEADERBOARD_ID";
        
        /// <summary>
        /// Caps the sign-in retries in AddScore; with 1, a failed submission is retried at most
        /// once.
        /// </summary>
        private const int MAX_ADD_SCORE_TRY = 1;

        private Activity activity;
        private AccountManager accountManager;
        /// <summary>
        /// Counts retries within one AddScore recursion; it is reset to 0 at the end of the
        /// non-retry path.
        /// </summary>
        private int currentAddScoreTry = 0;

        public void Initialize(Activity activity)
        {
            this.activity = activity;
            accountManager = DependencyService.Get<IAccountManager>() as AccountManager;
        }

        /// <summary>
        /// Returns true only if the score submission succeeds. When it fails with the
        /// reconnect-request status code, it asks for interactive sign-in, polls every 100 ms for
        /// up to 5000 ms until signing ends, and calls itself again. Trace: the first attempt
        /// fails, so the counter goes from 0 to 1; the second attempt fails, and 1 is not below
        /// MAX_ADD_SCORE_TRY, so the counter goes back to 0 and false is returned.
        /// </summary>
        public async Task<bool> AddScore(long score)
        {
            if (accountManager?.IsSignedIn != true)
                return false;

            // The client is built for the last Google account signed in on this activity.
            var board = Android.Gms.Games.GamesClass.GetLeaderboardsClient(activity, Android.Gms.Auth.Api.SignIn.GoogleSignIn.GetLastSignedInAccount(activity));

            if (board == null)
                return false;

            var taskCallback = new GoogleTaskImplementation<Android.Gms.Games.LeaderBoard.ScoreSubmissionData, ApiException>();
            board.SubmitScoreImmediate(LEADERBOARD_ID, score)
                    .AddOnFailureListener(taskCallback)
                    .AddOnSuccessListener(taskCallback);

            // Awaits the callback's TaskCompletionSource; after a failure, its Exception is read
            // for the status code checked below.
            var result = await taskCallback.TaskCompletionSource.Task;

            // A failure with an exception goes to Crashes with the leaderboard id and score;
            // otherwise the score is tracked as an analytics event.
            if (!result && taskCallback.Exception != null)
                Microsoft.AppCenter.Crashes.Crashes.TrackError(taskCallback.Exception, new System.Collections.Generic.Dictionary<string, string> { { "LEADERBOARD", LEADERBOARD_ID }, { "LEADERBOARD_SCORE", score.ToString() } });
            else
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("LEADERBOARD", new System.Collections.Generic.Dictionary<string, string>() { { "SCORE", score.ToString() } });

            if (!result && taskCallback.Exception != null && taskCallback.Exception.StatusCode == ERR_CLIENT_RECONNECTED_REQUEST && currentAddScoreTry < MAX_ADD_SCORE_TRY)
            {
                currentAddScoreTry++;
                accountManager.SignInInteractively();
                var taskResult = await TaskUtils.WaitTask(() => !accountManager.IsSigning, delayCheck: 100, timeout: 5000);

                // If the wait times out, execution falls through and the original false result is
                // returned.
                if (taskResult)
                    return await AddScore(score);
            }
            currentAddScoreTry = 0;
            return result;
        }

        /// <summary>
        /// Fetches the leaderboard intent and starts it with RC_LEADERBOARD_UI as the request code.
        /// It returns false when not signed in, when no client is obtained, or when the task fails.
        /// </summary>
        public async Task<bool> OpenLeaderboardView()
        {
            if (accountManager?.IsSignedIn != true)
                return false;

            var board = Android.Gms.Games.GamesClass.GetLeaderboardsClient(activity, Android.Gms.Auth.Api.SignIn.GoogleSignIn.GetLastSignedInAccount(activity));

            if (board == null)
                return false;

            var taskCallback = new GoogleTaskImplementation<Android.Content.Intent, ApiException>();
            board.GetLeaderboardIntent(LEADERBOARD_ID, 2)
                    .AddOnFailureListener(taskCallback)
                    .AddOnSuccessListener(taskCallback);

            var result = await taskCallback.TaskCompletionSource.Task;

            // Result is the Intent that the callback holds after the task succeeds.
            if (result)
                activity.StartActivityForResult(taskCallback.Result, RC_LEADERBOARD_UI);

            if (!result && taskCallback.Exception != null)
                Microsoft.AppCenter.Crashes.Crashes.TrackError(taskCallback.Exception, new System.Collections.Generic.Dictionary<string, string> { { "LEADERBOARD_OPEN", "Open" } });

            return result;
        }
    }
}
