/*
 * Connects the app's Achievements enum to Google Play Games achievements on Android. Initialize
 * stores the activity and the shared account manager, and every later call uses that activity.
 * Each call builds an achievements client for the last signed-in Google account and registers a
 * GoogleTaskImplementation as both the failure and the success listener of the returned Google
 * task. It then awaits that helper's completion source. Unlock and Increment report failures to
 * App Center Crashes and other outcomes to Analytics, and they retry once after an interactive
 * sign-in when a failure carries a particular status code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common.Apis;
using Android.Gms.Games;
using Android.Gms.Games.Achievement;
using Microsoft.AppCenter.Crashes;
using NumbersAndCards.DependencyServices;
using NumbersAndCards.Droid.Utils;
using NumbersAndCards.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: Dependency(typeof(NumbersAndCards.Droid.DependencyImpl.AchievementsManager))]
namespace NumbersAndCards.Droid.DependencyImpl
{
    public class AchievementsManager : Java.Lang.Object, IAchievementsManager
    {
        private const int ERR_CLIENT_RECONNECTED_REQUEST = 26502;
        private const int RC_ACHIEVEMENT_UI = 9003;

        /// <summary>
        /// Each counter is compared to its limit with "&lt;", so a limit of 1 allows exactly one
        /// sign-in and retry per failed call.
        /// </summary>
        private const int MAX_UNLOCK_TRY = 1;
        private const int MAX_INCREMENT_TRY = 1;

        /// <summary>
        /// Lookups go both ways: Unlock and Increment look up by enum key, and parsing a loaded
        /// achievement looks up by ID value.
        /// </summary>
        private readonly Dictionary<Achievements, string> achievementsAssocations;

        private Activity activity;
        private AccountManager accountManager;

        private int currentUnlockTry = 0;
        private int currentIncrementTry = 0;

        public AchievementsManager()
        {
            this.achievementsAssocations = new Dictionary<Achievements, string>
            {
                { Achievements.BEGGINER_PLAYER, "YOUR_ACHIEVEMENT_ID_01" },
                { Achievements.EXPERIENCED_PLAYER, "YOUR_ACHIEVEMENT_ID_02" },
                { Achievements.PRO_PLAYER, "YOUR_ACHIEVEMENT_ID_03" },
                { Achievements.RELAXED, "YOUR_ACHIEVEMENT_ID_04" },
                { Achievements.EASY_AS_PIE, "YOUR_ACHIEVEMENT_ID_05" },
                { Achievements.LETTING_THE_PLANE, "YOUR_ACHIEVEMENT_ID_06" },
                { Achievements.STUPID_BRAIN, "YOUR_ACHIEVEMENT_ID_07" },
                { Achievements.GURU, "YOUR_ACHIEVEMENT_ID_08" },
                { Achievements.BACHELOR_OF_SOQUETES, "YOUR_ACHIEVEMENT_ID_09" },
                { Achievements.MASTER_OF_SOQUETES, "YOUR_ACHIEVEMENT_ID_10" },
                { Achievements.TRICKY_PLAYER, "YOUR_ACHIEVEMENT_ID_11" },
                { Achievements.SILENCE_PLEASE, "YOUR_ACHIEVEMENT_ID_12" },
                { Achievements.FIGHTER, "YOUR_ACHIEVEMENT_ID_13" },
                { Achievements.I_AM_IN_THE_BRAIN_LOTTERY, "YOUR_ACHIEVEMENT_ID_14" },
                { Achievements.MANIAC, "YOUR_ACHIEVEMENT_ID_15" },
                { Achievements.DEVIL, "YOUR_ACHIEVEMENT_ID_16" },
                { Achievements.INFINITE_BALLS_OF_ENERGY, "YOUR_ACHIEVEMENT_ID_17" },
                { Achievements.WELL_GET_FUCKED, "YOUR_ACHIEVEMENT_ID_18" },
                { Achievements.OBSESSED, "YOUR_ACHIEVEMENT_ID_19" },
            };
        }

        public void Initialize(Activity activity)
        {
            this.activity = activity;
            // The "as" cast leaves this null when the registered IAccountManager is not this
            // platform's AccountManager. The "?.IsSignedIn != true" checks below then make
            // OpenAchievementsView, Unlock and Increment return false instead of throwing.
            this.accountManager = DependencyService.Get<IAccountManager>() as AccountManager;
        }

        public async Task<List<AchievementModel>> GetAchievements()
        {
            // This method does not consult the account manager, and a failed load yields an empty
            // list.
            var taskImplementation = new GoogleTaskImplementation<AnnotatedData, ApiException>();
            // Load(true) asks Play Games for a forced reload instead of cached data.
            GamesClass.GetAchievementsClient(this.activity, GoogleSignIn.GetLastSignedInAccount(this.activity))
                      .Load(true)
                      .AddOnFailureListener(taskImplementation)
                      .AddOnSuccessListener(taskImplementation);

            // On success the loaded buffer is cast to IAchievementBuffer and listed. The Where
            // filter drops any achievement whose ID is not in the dictionary, which also
            // guarantees that First in ParseAchievement finds a match.
            return (await taskImplementation.TaskCompletionSource.Task) ? 
                   (await taskImplementation.Result.Get().JavaCast<IAchievementBuffer>().ToListAsync<IAchievement>()).Where(this.IsAchievement).Select(this.ParseAchievement).ToList() : 
                   new List<AchievementModel>();
        }


        public async Task<bool> OpenAchievementsView()
        {
            if (accountManager?.IsSignedIn != true)
                return false;

            var client = GamesClass.GetAchievementsClient(this.activity, GoogleSignIn.GetLastSignedInAccount(this.activity));
            if (client == null)
                return false;

            var taskImplementation = new GoogleTaskImplementation<Intent, ApiException>();
            client.GetAchievementsIntent()
                  .AddOnFailureListener(taskImplementation)
                  .AddOnSuccessListener(taskImplementation);

            var result = await taskImplementation.TaskCompletionSource.Task;
            // The launch is tagged with RC_ACHIEVEMENT_UI, so the activity's result callback can
            // tell this screen apart from other launches.
            if (result)
                activity.StartActivityForResult(taskImplementation.Result, RC_ACHIEVEMENT_UI);

            if (result == false && taskImplementation.Exception != null)
            {
                var exception = taskImplementation.Exception;

                // Only a failure that carries an exception is reported; a false result without one
                // is returned silently.
                Crashes.TrackError(exception, new Dictionary<string, string>() { { "ACHIEVEMENT_OPEN", "Open" } });
            }

            return result;
        }

        public async Task<bool> Unlock(Achievements achievement)
        {
            if (accountManager?.IsSignedIn != true)
                return false;

            var client = GamesClass.GetAchievementsClient(this.activity, GoogleSignIn.GetLastSignedInAccount(this.activity));
            if (client == null)
                return false;

            var taskImplementation = new GoogleTaskImplementation<object, ApiException>();
            // The achievement needs an entry in the dictionary, or the indexer throws
            // KeyNotFoundException before any request is made.
            client.UnlockImmediate(achievementsAssocations[achievement])
                  .AddOnFailureListener(taskImplementation)
                  .AddOnSuccessListener(taskImplementation);

            var result = await taskImplementation.TaskCompletionSource.Task;

            if (result == false && taskImplementation.Exception != null)
            {
                var exception = taskImplementation.Exception;

                Crashes.TrackError(exception, new Dictionary<string, string>() { { "ACHIEVEMENT_UNLOCK", achievement.ToString() } });
            } else
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("ACHIEVEMENT", new Dictionary<string, string> { { "UNLOCK", achievement.ToString() } });
            }

            // A retry needs a failure whose StatusCode equals ERR_CLIENT_RECONNECTED_REQUEST and
            // an unused allowance. With the limit of 1, the first such failure moves
            // currentUnlockTry from 0 to 1, starts an interactive sign-in and calls Unlock again.
            // If that nested call fails the same way, 1 < 1 is false, so it resets the counter to
            // 0 and returns false.
            if (result == false && taskImplementation.Exception != null)
            {
                var exception = taskImplementation.Exception;

                if (exception.StatusCode == ERR_CLIENT_RECONNECTED_REQUEST && currentUnlockTry < MAX_UNLOCK_TRY)
                {
                    currentUnlockTry++;
                    // This only starts the sign-in. The retry happens only if TaskUtils.WaitTask
                    // reports true for IsSigning turning false; otherwise the original failure is
                    // returned.
                    accountManager.SignInInteractively();
                    if (await TaskUtils.WaitTask(() => accountManager.IsSigning == false, 100, 5000))
                        return await Unlock(achievement);
                }
            }

            // This is reached after a success, a failure that cannot be retried, or a failed wait.
            // A successful retry returns earlier, but the nested call has already reset the
            // counter.
            currentUnlockTry = 0;

            return result;
        }

        public async Task<bool> Increment(Achievements achievement, int value)
        {
            if (accountManager?.IsSignedIn != true)
                return false;

            var client = GamesClass.GetAchievementsClient(this.activity, GoogleSignIn.GetLastSignedInAccount(this.activity));
            if (client == null)
                return false;

            var taskImplementation = new GoogleTaskImplementation<BooleanResult, ApiException>();
            client.IncrementImmediate(achievementsAssocations[achievement], value)
                  .AddOnFailureListener(taskImplementation)
                  .AddOnSuccessListener(taskImplementation);

            var result = await taskImplementation.TaskCompletionSource.Task;

            if (result == false && taskImplementation.Exception != null)
            {
                var exception = taskImplementation.Exception;

                Crashes.TrackError(exception, new Dictionary<string, string>() { { "ACHIEVEMENT_INCREMENT", achievement.ToString() }, { "ACHIEVEMENT_INCREMENT_VALUE", value.ToString() } });
            } else
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("ACHIEVEMENT", new Dictionary<string, string> { { "INCREMENT", achievement.ToString() } });
            }

            // Same single-retry rule as Unlock, but with its own counter, so an Unlock retry does
            // not use up Increment's allowance.
            if (result == false && taskImplementation.Exception != null)
            {
                var exception = taskImplementation.Exception;

                if (exception.StatusCode == ERR_CLIENT_RECONNECTED_REQUEST && currentIncrementTry < MAX_INCREMENT_TRY)
                {
                    currentIncrementTry++;
                    accountManager.SignInInteractively();
                    if (await TaskUtils.WaitTask(() => accountManager.IsSigning == false, 100, 5000))
                        return await Increment(achievement, value);
                }
            }

            currentIncrementTry = 0;

            return result;
        }

        private bool IsAchievement(IAchievement x)
        {
            return achievementsAssocations.ContainsValue(x.AchievementId);
        }

        /// <summary>
        /// The enum key comes from a reverse lookup by ID. The fifth argument is true for any state
        /// other than Unlocked. Incremental achievements report CurrentSteps, and standard ones
        /// report 0.
        /// </summary>
        private AchievementModel ParseAchievement(IAchievement x)
        {
            return new AchievementModel(
                    achievementsAssocations.First(y => y.Value == x.AchievementId).Key,
                    x.AchievementId,
                    x.Name,
                    x.Description,
                    x.State != AchievementState.Unlocked,
                    x.Type == AchievementType.Incremental ? x.CurrentSteps : 0
                );
        }
    }
}
