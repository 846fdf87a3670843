// Stand-in for Google Play Services (sign-in, Play Games and AdMob rewarded video): one in-memory
// back end, PlayServices, holds the device's account, the user's answer on the sign-in screen, the
// saved games, the achievements and leaderboards that a test or a run configures, and the ad that
// is on screen. It is not Google's service: nothing leaves the process.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common.Apis;
using Android.Gms.Games.Achievement;

namespace Android.Gms.Tasks
{
    public interface IOnCompleteListener
    {
        void OnComplete(Task task);
    }

    public interface IOnSuccessListener
    {
        void OnSuccess(Java.Lang.Object result);
    }

    public interface IOnFailureListener
    {
        void OnFailure(Java.Lang.Exception e);
    }

    public interface IOnCanceledListener
    {
        void OnCanceled();
    }

    /// <summary>
    /// A call to the back end, finished when it is made; a listener added to it is called at once.
    /// </summary>
    public class Task : Java.Lang.Object
    {
        internal Task(Java.Lang.Object result, Java.Lang.Exception exception)
        {
            Result = result;
            Exception = exception;
        }

        public bool IsSuccessful => Exception == null;
        public Java.Lang.Object Result { get; }
        public Java.Lang.Exception Exception { get; }

        /// <summary>
        /// The back end answers every call, so no task is canceled.
        /// </summary>
        public bool IsCanceled => false;

        public Task AddOnSuccessListener(IOnSuccessListener listener)
        {
            if (IsSuccessful)
            {
                listener.OnSuccess(Result);
            }
            return this;
        }

        public Task AddOnFailureListener(IOnFailureListener listener)
        {
            if (!IsSuccessful)
            {
                listener.OnFailure(Exception);
            }
            return this;
        }
    }
}

namespace Android.Gms.Common
{
    using Android.Gms.Ads.Reward;
    using Android.Gms.Tasks;

    public static class ConnectionResult
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Context context)
        {
            // Only Success or ServiceMissing come back here; the real check also reports codes
            // such as an update being required or the service being disabled.
            return PlayServices.Available ? ConnectionResult.Success : ConnectionResult.ServiceMissing;
        }
    }

    /// <summary>
    /// The back end of the stand-in, with the state that a test or a run sets.
    /// </summary>
    public static class PlayServices
    {
        public const int SignInRequired = 4;
        public const int DeveloperError = 10;
        public const int AchievementUnknown = 3001;
        public const int AchievementNotIncremental = 3002;

        private static readonly Queue<int> failures = new Queue<int>();

        public static bool Available { get; set; }
        public static string PlayerName { get; set; }

        /// <summary>
        /// The user's answer on the sign-in screen: true signs in, false cancels.
        /// </summary>
        public static bool UserSignsIn { get; set; }

        public static Dictionary<string, AchievementEntity> Achievements { get; } = new Dictionary<string, AchievementEntity>();

        /// <summary>
        /// Each leaderboard's id with the best score submitted to it.
        /// </summary>
        public static Dictionary<string, long> Leaderboards { get; } = new Dictionary<string, long>();

        internal static Dictionary<string, byte[]> Snapshots { get; } = new Dictionary<string, byte[]>();
        internal static bool HasSignedIn { get; set; }
        internal static GoogleSignInAccount LastAccount { get; set; }

        public static RewardedVideoAd RewardedVideoAd { get; internal set; }

        /// <summary>
        /// The reward that the ad unit gives for a video watched to the end.
        /// </summary>
        public static int RewardAmount { get; set; }

        static PlayServices()
        {
            Reset();
        }

        public static void Reset()
        {
            Available = true;
            PlayerName = "Player";
            UserSignsIn = true;
            RewardAmount = 10;
            RewardedVideoAd = null;
            HasSignedIn = false;
            LastAccount = null;
            failures.Clear();
            Achievements.Clear();
            Leaderboards.Clear();
            Snapshots.Clear();
        }

        public static void AddAchievement(string id, string name, string description, int totalSteps = 0)
        {
            Achievements[id] = new AchievementEntity(id, name, description, totalSteps);
        }

        /// <summary>
        /// Makes the next games calls for saved games, achievements and leaderboards fail, one
        /// for each status code, in order.
        /// </summary>
        public static void FailNextCalls(params int[] statusCodes)
        {
            foreach (var statusCode in statusCodes)
            {
                failures.Enqueue(statusCode);
            }
        }

        /// <summary>
        /// Runs a games call for the account; an ApiException that it throws fails the task.
        /// </summary>
        internal static Task Call(GoogleSignInAccount account, Func<Java.Lang.Object> work, bool canFail = true)
        {
            try
            {
                if (account == null)
                {
                    throw new ApiException(SignInRequired);
                }
                if (canFail && failures.Count > 0)
                {
                    throw new ApiException(failures.Dequeue());
                }
                return new Task(work(), null);
            }
            catch (ApiException e)
            {
                return new Task(null, e);
            }
        }
    }
}

namespace Android.Gms.Common.Apis
{
    public class ApiException : Java.Lang.Exception
    {
        public ApiException(int statusCode) : base(statusCode + ": ")
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; }
    }

    public class Scope : Java.Lang.Object
    {
        public Scope(string uri)
        {
            Uri = uri;
        }

        public string Uri { get; }
    }

    public class BooleanResult : Java.Lang.Object
    {
        public BooleanResult(bool value)
        {
            Value = value;
        }

        public bool Value { get; }
    }
}

namespace Android.Gms.Drive
{
    public static class DriveClass
    {
        public static readonly Scope ScopeAppfolder = new Scope("https://www.googleapis.com/auth/drive.appdata");
    }
}

namespace Android.Gms.Auth.Api
{
    public static class Auth
    {
        public static GoogleSignInApi GoogleSignInApi { get; } = new GoogleSignInApi();
    }
}

namespace Android.Gms.Auth.Api.SignIn
{
    using Android.Gms.Common;
    using Android.Gms.Tasks;

    public class GoogleSignInAccount : Java.Lang.Object
    {
        internal GoogleSignInAccount(string displayName, Scope[] grantedScopes)
        {
            DisplayName = displayName;
            GrantedScopes = grantedScopes;
        }

        public string DisplayName { get; }
        public Scope[] GrantedScopes { get; }
    }

    public class GoogleSignInResult : Java.Lang.Object
    {
        internal GoogleSignInResult(GoogleSignInAccount account)
        {
            SignInAccount = account;
        }

        public bool IsSuccess => SignInAccount != null;
        public GoogleSignInAccount SignInAccount { get; }
    }

    public class GoogleSignInApi : Java.Lang.Object
    {
        public GoogleSignInResult GetSignInResultFromIntent(Intent data)
        {
            return new GoogleSignInResult(data?.Extra as GoogleSignInAccount);
        }
    }

    public class GoogleSignInOptions : Java.Lang.Object
    {
        public static readonly GoogleSignInOptions DefaultGamesSignIn = new GoogleSignInOptions(new[] { new Scope("https://www.googleapis.com/auth/games_lite") });

        private readonly Scope[] scopes;

        private GoogleSignInOptions(Scope[] scopes)
        {
            this.scopes = scopes;
        }

        public Scope[] GetScopeArray() => scopes;

        public class Builder : Java.Lang.Object
        {
            private readonly List<Scope> scopes;

            public Builder(GoogleSignInOptions options)
            {
                scopes = options.scopes.ToList();
            }

            public Builder RequestScopes(params Scope[] scopes)
            {
                this.scopes.AddRange(scopes);
                return this;
            }

            public GoogleSignInOptions Build() => new GoogleSignInOptions(scopes.ToArray());
        }
    }

    public class GoogleSignInClient : Java.Lang.Object
    {
        private const string SignInAction = "com.google.android.gms.auth.GOOGLE_SIGN_IN";

        private readonly GoogleSignInOptions options;

        internal GoogleSignInClient(GoogleSignInOptions options)
        {
            this.options = options;
        }

        /// <summary>
        /// The sign-in screen: it answers with the user's choice, and a user who signs in becomes
        /// the device's signed-in account.
        /// </summary>
        public Intent SignInIntent => new Intent(SignInAction)
        {
            Answer = () =>
            {
                if (!PlayServices.UserSignsIn)
                {
                    return null;
                }
                PlayServices.HasSignedIn = true;
                PlayServices.LastAccount = NewAccount();
                return new Intent(SignInAction) { Extra = PlayServices.LastAccount };
            }
        };

        /// <summary>
        /// Succeeds once the user has signed in on this device, even after a sign-out.
        /// </summary>
        public Task SilentSignIn()
        {
            return PlayServices.Call(PlayServices.HasSignedIn ? NewAccount() : null, () => PlayServices.LastAccount = NewAccount(), false);
        }

        public Task SignOut()
        {
            PlayServices.LastAccount = null;
            return new Task(null, null);
        }

        private GoogleSignInAccount NewAccount() => new GoogleSignInAccount(PlayServices.PlayerName, options.GetScopeArray());
    }

    public static class GoogleSignIn
    {
        public static GoogleSignInAccount GetLastSignedInAccount(Context context) => PlayServices.LastAccount;

        public static GoogleSignInClient GetClient(Activity activity, GoogleSignInOptions options) => new GoogleSignInClient(options);

        public static bool HasPermissions(GoogleSignInAccount account, params Scope[] scopes)
        {
            // Scopes match here only as the same object, since this Scope has no value equality;
            // Google's Scope compares equal by its URI.
            return account != null && scopes.All(account.GrantedScopes.Contains);
        }
    }
}

namespace Android.Gms.Games
{
    using Android.Gms.Common;
    using Android.Gms.Games.LeaderBoard;
    using Android.Gms.Games.Snapshot;
    using Android.Gms.Tasks;

    public static class GamesClass
    {
        public static SnapshotsClient GetSnapshotsClient(Activity activity, GoogleSignInAccount account) => new SnapshotsClient(account);
        public static PlayersClient GetPlayersClient(Activity activity, GoogleSignInAccount account) => new PlayersClient(account);
        public static AchievementsClient GetAchievementsClient(Activity activity, GoogleSignInAccount account) => new AchievementsClient(account);
        public static LeaderboardsClient GetLeaderboardsClient(Activity activity, GoogleSignInAccount account) => new LeaderboardsClient(account);
    }

    public static class JavaObjectExtensions
    {
        public static T JavaCast<T>(this Java.Lang.Object instance) where T : class
        {
            return (T)(object)instance;
        }

        public static System.Threading.Tasks.Task<List<T>> ToListAsync<T>(this IEnumerable buffer)
        {
            return System.Threading.Tasks.Task.FromResult(buffer.Cast<T>().ToList());
        }
    }

    public class PlayerEntity : Java.Lang.Object
    {
        internal PlayerEntity(string displayName)
        {
            DisplayName = displayName;
        }

        public string DisplayName { get; }
    }

    public class PlayersClient : Java.Lang.Object
    {
        private readonly GoogleSignInAccount account;

        internal PlayersClient(GoogleSignInAccount account)
        {
            this.account = account;
        }

        public Task GetCurrentPlayer() => PlayServices.Call(account, () => new PlayerEntity(account.DisplayName), false);
    }

    public class AnnotatedData : Java.Lang.Object
    {
        private readonly Java.Lang.Object data;

        internal AnnotatedData(Java.Lang.Object data)
        {
            this.data = data;
        }

        public Java.Lang.Object Get() => data;
    }

    public class AchievementsClient : Java.Lang.Object
    {
        private readonly GoogleSignInAccount account;

        internal AchievementsClient(GoogleSignInAccount account)
        {
            this.account = account;
        }

        public Task Load(bool forceReload)
        {
            // forceReload is ignored, and the buffer holds the same entities that later unlock and
            // increment calls change, so a loaded list shows later progress; Google's buffer holds
            // the data as it was loaded.
            return PlayServices.Call(account, () => new AnnotatedData(new AchievementBuffer(PlayServices.Achievements.Values.ToList())));
        }

        public Task UnlockImmediate(string id)
        {
            return PlayServices.Call(account, () =>
            {
                Find(id).State = AchievementState.Unlocked;
                return null;
            });
        }

        /// <summary>
        /// Adds the steps up to the total, which unlocks the achievement; the result tells whether
        /// this call unlocked it.
        /// </summary>
        public Task IncrementImmediate(string id, int numSteps)
        {
            return PlayServices.Call(account, () =>
            {
                var achievement = Find(id);
                if (achievement.Type != AchievementType.Incremental)
                {
                    throw new ApiException(PlayServices.AchievementNotIncremental);
                }
                var wasLocked = achievement.State != AchievementState.Unlocked;
                achievement.CurrentSteps = Math.Min(achievement.TotalSteps, achievement.CurrentSteps + numSteps);
                if (achievement.CurrentSteps == achievement.TotalSteps)
                {
                    achievement.State = AchievementState.Unlocked;
                }
                return new BooleanResult(wasLocked && achievement.State == AchievementState.Unlocked);
            });
        }

        public Task GetAchievementsIntent() => PlayServices.Call(account, () => new Intent("com.google.android.gms.games.SHOW_ACHIEVEMENTS"));

        private static AchievementEntity Find(string id)
        {
            return PlayServices.Achievements.TryGetValue(id, out var achievement) ? achievement : throw new ApiException(PlayServices.AchievementUnknown);
        }
    }

    public class LeaderboardsClient : Java.Lang.Object
    {
        private readonly GoogleSignInAccount account;

        internal LeaderboardsClient(GoogleSignInAccount account)
        {
            this.account = account;
        }

        /// <summary>
        /// The leaderboard keeps the best score.
        /// </summary>
        public Task SubmitScoreImmediate(string leaderboardId, long score)
        {
            return PlayServices.Call(account, () =>
            {
                if (!PlayServices.Leaderboards.TryGetValue(leaderboardId, out var best))
                {
                    throw new ApiException(PlayServices.DeveloperError);
                }
                // The higher score is always kept here, whereas a Play Games leaderboard can be
                // set so that lower scores rank better.
                PlayServices.Leaderboards[leaderboardId] = Math.Max(best, score);
                return new ScoreSubmissionData(leaderboardId, score);
            });
        }

        public Task GetLeaderboardIntent(string leaderboardId, int timeSpan)
        {
            // leaderboardId and timeSpan are ignored by this stub; Google's intent opens that
            // leaderboard at that time span.
            return PlayServices.Call(account, () => new Intent("com.google.android.gms.games.VIEW_LEADERBOARD"));
        }
    }
}

namespace Android.Gms.Games.LeaderBoard
{
    public class ScoreSubmissionData : Java.Lang.Object
    {
        internal ScoreSubmissionData(string leaderboardId, long score)
        {
            LeaderboardId = leaderboardId;
            Score = score;
        }

        public string LeaderboardId { get; }
        public long Score { get; }
    }
}

namespace Android.Gms.Games.Achievement
{
    public enum AchievementState
    {
        Unlocked,
        Revealed,
        Hidden
    }

    public enum AchievementType
    {
        Standard,
        Incremental
    }

    public interface IAchievement
    {
        string AchievementId { get; }
        string Name { get; }
        string Description { get; }
        AchievementState State { get; }
        AchievementType Type { get; }
        int CurrentSteps { get; }
    }

    public interface IAchievementBuffer : IEnumerable<IAchievement>
    {
    }

    public class AchievementEntity : Java.Lang.Object, IAchievement
    {
        /// <summary>
        /// A total of 0 steps makes a standard achievement.
        /// </summary>
        internal AchievementEntity(string id, string name, string description, int totalSteps)
        {
            AchievementId = id;
            Name = name;
            Description = description;
            Type = totalSteps > 0 ? AchievementType.Incremental : AchievementType.Standard;
            TotalSteps = totalSteps;
            State = AchievementState.Revealed;
        }

        public string AchievementId { get; }
        public string Name { get; }
        public string Description { get; }
        public AchievementState State { get; internal set; }
        public AchievementType Type { get; }
        public int CurrentSteps { get; internal set; }
        public int TotalSteps { get; }
    }

    internal class AchievementBuffer : Java.Lang.Object, IAchievementBuffer
    {
        private readonly List<AchievementEntity> achievements;

        internal AchievementBuffer(List<AchievementEntity> achievements)
        {
            this.achievements = achievements;
        }

        public IEnumerator<IAchievement> GetEnumerator() => achievements.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Android.Gms.Games.Snapshot
{
    using Android.Gms.Common;
    using Android.Gms.Tasks;

    public interface ISnapshotContents
    {
        bool WriteBytes(byte[] content);
        byte[] ReadFully();
        void Close();
    }

    public interface ISnapshot
    {
        SnapshotMetadata Metadata { get; }
        ISnapshotContents SnapshotContents { get; }
    }

    public interface ISnapshotMetadataChange
    {
        string Description { get; }
    }

    public class SnapshotMetadata : Java.Lang.Object
    {
        internal SnapshotMetadata(string uniqueName)
        {
            UniqueName = uniqueName;
        }

        public string UniqueName { get; }
        public string Description { get; internal set; }
    }

    public class SnapshotMetadataChange : Java.Lang.Object, ISnapshotMetadataChange
    {
        public string Description { get; internal set; }
    }

    public class SnapshotMetadataChangeBuilder : Java.Lang.Object
    {
        private readonly SnapshotMetadataChange change = new SnapshotMetadataChange();

        public SnapshotMetadataChangeBuilder SetDescription(string description)
        {
            change.Description = description;
            return this;
        }

        public ISnapshotMetadataChange Build() => change;
    }

    internal class SnapshotContents : Java.Lang.Object, ISnapshotContents
    {
        private byte[] content;
        private bool closed;

        internal SnapshotContents(byte[] content)
        {
            this.content = content;
        }

        public bool WriteBytes(byte[] content)
        {
            if (closed)
            {
                return false;
            }
            this.content = content;
            return true;
        }

        /// <summary>
        /// The stored array itself is returned, and WriteBytes and CommitAndClose keep the caller's
        /// array, so changing one of those arrays changes the saved game; Google's contents read
        /// and write a file.
        /// </summary>
        public byte[] ReadFully() => content;

        public void Close() => closed = true;
    }

    public class SnapshotEntity : Java.Lang.Object, ISnapshot
    {
        internal SnapshotEntity(SnapshotMetadata metadata, ISnapshotContents contents)
        {
            Metadata = metadata;
            SnapshotContents = contents;
        }

        public SnapshotMetadata Metadata { get; }
        public ISnapshotContents SnapshotContents { get; }
    }

    public class SnapshotsClient : Java.Lang.Object
    {
        public const int ResolutionPolicyMostRecentlyModified = -3;
        private const int SnapshotNotFound = 4000;

        private readonly GoogleSignInAccount account;

        internal SnapshotsClient(GoogleSignInAccount account)
        {
            this.account = account;
        }

        public class DataOrConflict : Java.Lang.Object
        {
            internal DataOrConflict(Java.Lang.Object data)
            {
                Data = data;
            }

            public Java.Lang.Object Data { get; }
        }

        public Task Open(string fileName, bool createIfNotFound, int conflictPolicy)
        {
            // conflictPolicy is ignored and a conflict never comes back here, unlike Google's
            // Open, whose DataOrConflict can hold a conflict to resolve.
            return PlayServices.Call(account, () =>
            {
                if (!PlayServices.Snapshots.TryGetValue(fileName, out var content))
                {
                    if (!createIfNotFound)
                    {
                        throw new ApiException(SnapshotNotFound);
                    }
                    PlayServices.Snapshots[fileName] = content = new byte[0];
                }
                return new DataOrConflict(new SnapshotEntity(new SnapshotMetadata(fileName), new SnapshotContents(content)));
            });
        }

        public Task CommitAndClose(ISnapshot snapshot, ISnapshotMetadataChange metadataChange)
        {
            return PlayServices.Call(account, () =>
            {
                PlayServices.Snapshots[snapshot.Metadata.UniqueName] = snapshot.SnapshotContents.ReadFully();
                snapshot.Metadata.Description = metadataChange.Description;
                snapshot.SnapshotContents.Close();
                return snapshot.Metadata;
            });
        }

        public Task Delete(SnapshotMetadata metadata)
        {
            return PlayServices.Call(account, () =>
            {
                PlayServices.Snapshots.Remove(metadata.UniqueName);
                return null;
            });
        }
    }
}

namespace Android.Gms.Ads
{
    using Android.Gms.Common;

    public static class MobileAds
    {
        public static string ApplicationCode { get; private set; }

        public static void Initialize(Context context, string applicationCode)
        {
            ApplicationCode = applicationCode;
        }

        public static Reward.IRewardedVideoAd GetRewardedVideoAdInstance(Context context)
        {
            // Each call makes a new ad and keeps it as PlayServices.RewardedVideoAd; Google's
            // returns one shared instance.
            return PlayServices.RewardedVideoAd = new Reward.RewardedVideoAd();
        }
    }

    public class AdRequest : Java.Lang.Object
    {
        public const int ErrorCodeNetworkError = 2;

        public class Builder : Java.Lang.Object
        {
            public AdRequest Build() => new AdRequest();
        }
    }
}

namespace Android.Gms.Ads.Reward
{
    using Android.Gms.Common;
    using Xamarin.Essentials;

    public interface IRewardItem
    {
        int Amount { get; }
        string Type { get; }
    }

    public interface IRewardedVideoAdListener
    {
        void OnRewarded(IRewardItem reward);
        void OnRewardedVideoAdClosed();
        void OnRewardedVideoAdFailedToLoad(int errorCode);
        void OnRewardedVideoAdLeftApplication();
        void OnRewardedVideoAdLoaded();
        void OnRewardedVideoAdOpened();
        void OnRewardedVideoCompleted();
        void OnRewardedVideoStarted();
    }

    public interface IRewardedVideoAd
    {
        IRewardedVideoAdListener RewardedVideoAdListener { get; set; }
        bool IsLoaded { get; }
        void LoadAd(string adUnitId, AdRequest request);
        void Show();
        void Pause(Context context);
        void Resume(Context context);
        void Destroy(Context context);
    }

    internal class RewardItem : Java.Lang.Object, IRewardItem
    {
        public int Amount { get; set; }
        public string Type { get; set; }
    }

    /// <summary>
    /// Loads while the device is online; a shown video plays until the host ends it.
    /// </summary>
    public class RewardedVideoAd : Java.Lang.Object, IRewardedVideoAd
    {
        public IRewardedVideoAdListener RewardedVideoAdListener { get; set; }
        public bool IsLoaded { get; private set; }
        public bool IsShowing { get; private set; }
        public bool IsPaused { get; private set; }
        public bool IsDestroyed { get; private set; }
        public int TimesShown { get; private set; }
        public string AdUnitId { get; private set; }

        public void LoadAd(string adUnitId, AdRequest request)
        {
            // The listener hears the outcome within this call, and being offline is the only
            // failure; a real ad answers later and can also fail for other reasons, such as no ad
            // to fill.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                RewardedVideoAdListener?.OnRewardedVideoAdFailedToLoad(AdRequest.ErrorCodeNetworkError);
                return;
            }
            AdUnitId = adUnitId;
            IsLoaded = true;
            RewardedVideoAdListener?.OnRewardedVideoAdLoaded();
        }

        public void Show()
        {
            if (!IsLoaded)
            {
                return;
            }
            IsShowing = true;
            TimesShown++;
            RewardedVideoAdListener?.OnRewardedVideoAdOpened();
            RewardedVideoAdListener?.OnRewardedVideoStarted();
        }

        /// <summary>
        /// The user leaves the video: one watched to the end completes and rewards before it
        /// closes.
        /// </summary>
        public void End(bool watched)
        {
            if (watched)
            {
                RewardedVideoAdListener?.OnRewardedVideoCompleted();
                RewardedVideoAdListener?.OnRewarded(new RewardItem { Amount = PlayServices.RewardAmount, Type = "coins" });
            }
            IsShowing = false;
            IsLoaded = false;
            RewardedVideoAdListener?.OnRewardedVideoAdClosed();
        }

        public void Pause(Context context) => IsPaused = true;

        public void Resume(Context context) => IsPaused = false;

        public void Destroy(Context context)
        {
            IsDestroyed = true;
            IsLoaded = false;
            RewardedVideoAdListener = null;
        }
    }
}
