using Android.App;
using Android.Content;
using Android.Gms.Auth.Api;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.Gms.Drive;
using Android.Gms.Games;
using Android.Gms.Games.Snapshot;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using NumbersAndCards.DependencyServices;
using NumbersAndCards.Droid.DependencyImpl;
using NumbersAndCards.Droid.Utils;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: Dependency(typeof(AccountManager))]
namespace NumbersAndCards.Droid.DependencyImpl
{
    public class AccountManager : Java.Lang.Object, IAccountManager
    {
        #region Fields
        private const int RC_SIGN_IN = 9001;

        /// <summary>If permission was revoked at any point.</summary>
        private const int SIGN_IN_REQUIRED = 4;

        /// <summary>How many times to try to get the account name.</summary>
        private const int MAX_GET_ACCOUNT_NAME_TRY = 1;

        /// <summary>
        /// Reference to the activity that is used for sign-on.
        /// </summary>
        private Activity activity;

        /// <summary>
        /// Dictionary of the saved data file names.
        /// </summary>
        private Dictionary<AccountManagerSavedDataScopes, string> savedDataFiles = new Dictionary<AccountManagerSavedDataScopes, string>
        {
            { AccountManagerSavedDataScopes.AccountData, "saved_data_account" },
            { AccountManagerSavedDataScopes.Cards, "saved_data_cards" },
            { AccountManagerSavedDataScopes.Decks, "saved_data_decks" },
            { AccountManagerSavedDataScopes.Campaign, "saved_data_campaign" },
            { AccountManagerSavedDataScopes.Challenges, "saved_data_challenges" },
            { AccountManagerSavedDataScopes.TwoCardsChallenges, "saved_data_two_cards" },
            { AccountManagerSavedDataScopes.Energy, "saved_data_energy" },
            { AccountManagerSavedDataScopes.Rewards, "saved_data_rewards" },
            { AccountManagerSavedDataScopes.Inventory, "saved_data_inventory" },
            { AccountManagerSavedDataScopes.Lessons, "saved_data_lessons" },
            { AccountManagerSavedDataScopes.LoginReward, "saved_data_daily_rewards" }
        };

        /// <summary>
        /// Remembers how many times the account name was try to be gotten.
        /// </summary>
        private int currentGetAccountNameTry;
        #endregion

        #region Events
        /// <summary>
        /// Event that is fired when it's currently signing in to the account manager.
        /// </summary>
        public event EventHandler SigningIn;

        /// <summary>
        /// Event that is fired when it has signed in to the account manager.
        /// </summary>
        public event EventHandler SignedIn;

        /// <summary>
        /// Event that is fired when it has failed the signing in in to the account manager.
        /// </summary>
        public event EventHandler<SignInFailReason> SignInFail;

        /// <summary>
        /// Event that is fired when it has signed out from the account manager.
        /// </summary>
        public event EventHandler SignedOut;
        #endregion

        #region Properties
        /// <summary>
        /// Whether it is signed in to the account manager.
        /// </summary>
        public bool IsSignedIn
        {
            get
            {
                // Being signed in requires that the last signed-in account exists and still holds
                // every scope in the options. If Initialize has not run, GoogleSignInOptions is
                // null here.
                return GoogleSignIn.HasPermissions(GoogleSignIn.GetLastSignedInAccount(activity), GoogleSignInOptions.GetScopeArray());
            }
        }

        /// <summary>
        /// Whether it is currently signing in to the account manager.
        /// </summary>
        public bool IsSigning
        {
            get;
            private set;
        }

        /// <summary>
        /// The name of the account signed in to the account manager.
        /// </summary>
        public string AccountSignedName
        {
            get;
            private set;
        }

        /// <summary>
        /// Implementation of the Google Sign-In client.
        /// </summary>
        public GoogleSignInClient GoogleSignInClient
        {
            get;
            private set;
        }

        /// <summary>
        /// Client options of the Google Sign-In client.
        /// </summary>
        public GoogleSignInOptions GoogleSignInOptions
        {
            get;
            private set;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Initializes the account manager dependency.
        /// </summary>
        /// <param name="activity">The platform-specific implementation of the Activity.</param>
        public void Initialize(Activity activity)
        {
            this.activity = activity;
            // The app-folder Drive scope is requested on top of the default games sign-in.
            // IsSignedIn checks for these same scopes, so changing them here changes what counts
            // as being signed in.
            this.GoogleSignInOptions = new GoogleSignInOptions.Builder(GoogleSignInOptions.DefaultGamesSignIn)
                .RequestScopes(DriveClass.ScopeAppfolder)
                .Build();
            GoogleSignInClient = GoogleSignIn.GetClient(this.activity, GoogleSignInOptions);
        }

        /// <summary>
        /// Tries to sign in to the account manager.
        /// </summary>
        public async Task SignIn()
        {
            if (GoogleSignInClient == null)
            {
                GoogleSignInClient = GoogleSignIn.GetClient(activity, GoogleSignInOptions);
            }
            
            // An account that is already signed in with all scopes skips the connectivity and Play
            // Services checks completely.
            if (IsSignedIn)
            {
                AccountSignedName = await GetAccountName(GoogleSignIn.GetLastSignedInAccount(activity));
                SignedIn?.Invoke(this, EventArgs.Empty);
            }
            else if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                SignInFail?.Invoke(this, SignInFailReason.NoInternet);
                // A blank exception is tracked only so the failure reason shows up as a property
                // in crash reporting.
                Crashes.TrackError(new Exception(), new Dictionary<string, string>()
                {
                    { "FAIL REASON", SignInFailReason.NoInternet.ToString() }
                });
            }
            else if (GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(activity) != ConnectionResult.Success)
            {
                SignInFail?.Invoke(this, SignInFailReason.GooglePlayNotAvailable);
                Crashes.TrackError(new Exception(), new Dictionary<string, string>()
                {
                    { "FAIL REASON", SignInFailReason.GooglePlayNotAvailable.ToString() }
                });
            }
            else if (!await SignInSilently())
            {
                SignInInteractively();
            }
        }

        /// <summary>
        /// Tries to sign in to the account manager without prompting the sign in screen.
        /// </summary>
        /// <returns>Returns the Task to tell when it has finished.</returns>
        public async Task<bool> SignInSilently()
        {
            IsSigning = true;
            SigningIn?.Invoke(this, EventArgs.Empty);

            GoogleTaskImplementation<object, ApiException> taskImplementation = new GoogleTaskImplementation<object, ApiException>();
            GoogleSignInClient
                .SilentSignIn()
                .AddOnFailureListener(taskImplementation)
                .AddOnSuccessListener(taskImplementation);
            // The awaited value is true only when the success listener fires. Exception is set
            // only for failures that carry an ApiException.
            bool success = await taskImplementation.TaskCompletionSource.Task;

            if (!success && taskImplementation.Exception != null)
            {
                ApiException e = taskImplementation.Exception;
                Crashes.TrackError(e, new Dictionary<string, string>()
                {
                    { "FAIL REASON", "Sign in silently" }
                });
            }
            if (success)
            {
                Analytics.TrackEvent("SIGN IN", new Dictionary<string, string>()
                {
                    { "TYPE", "Silently" }
                });

                AccountSignedName = await GetAccountName(GoogleSignIn.GetLastSignedInAccount(activity));

                IsSigning = false;
                SignedIn?.Invoke(this, EventArgs.Empty);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tries to sign in to the account manager by prompting the sign in screen.
        /// </summary>
        public void SignInInteractively()
        {
            // This guard prevents SigningIn from being raised twice when the silent attempt has
            // already raised it.
            if (!IsSigning)
            {
                IsSigning = true;
                SigningIn?.Invoke(this, EventArgs.Empty);
            }
            // The result arrives through OnActivityResult, which the activity must forward,
            // matched on RC_SIGN_IN.
            activity.StartActivityForResult(GoogleSignInClient.SignInIntent, RC_SIGN_IN);
        }

        /// <summary>
        /// Tries to sign out from the account manager.
        /// </summary>
        public void SignOut()
        {
            if (IsSignedIn)
            {
                GoogleSignInClient?.SignOut();
            }
            IsSigning = false;
            AccountSignedName = null;
            SignedOut?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Tries to save the data in the account manager.
        /// </summary>
        /// <typeparam name="T">The type of data to be save.</typeparam>
        /// <param name="scope">The save data scope.</param>
        /// <param name="data">The data to be save.</param>
        /// <returns>Returns the Task to tell when it has finished.</returns>
        public async Task<bool> SaveData<T>(AccountManagerSavedDataScopes scope, T data) where T : SavedData
        {
            if (!IsSignedIn || Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                return false;
            }

            SnapshotsClient snapshotsClient = null;
            ISnapshotContents snapshotContents = null;
            bool success = false;

            GoogleTaskImplementation<SnapshotsClient.DataOrConflict, ApiException> accountDataImplementation = new GoogleTaskImplementation<SnapshotsClient.DataOrConflict, ApiException>();

            try
            {
                snapshotsClient = GamesClass.GetSnapshotsClient(activity, GoogleSignIn.GetLastSignedInAccount(activity));
                if(snapshotsClient == null)
                {
                    return false;
                }

                // Opening with create set to true makes a missing file come back as an empty
                // snapshot rather than a failure. Conflicts are resolved in favour of the most
                // recently modified copy, so Result.Data is expected to be the snapshot itself.
                snapshotsClient.Open(savedDataFiles[scope], true, SnapshotsClient.ResolutionPolicyMostRecentlyModified)
                    .AddOnFailureListener(accountDataImplementation)
                    .AddOnSuccessListener(accountDataImplementation);
                bool opened = await accountDataImplementation.TaskCompletionSource.Task;
                if (!opened && accountDataImplementation.Exception != null)
                {
                    ApiException e = accountDataImplementation.Exception;
                    Crashes.TrackError(e, new Dictionary<string, string>()
                    {
                        { "ACCOUNT_SAVE_DATA_OPEN", scope.ToString() }
                    });
                }

                if (opened)
                {
                    // Only the commit result is assigned to success, so a failed open gives false.
                    // Here a missing snapshot returns false directly.
                    if (!(accountDataImplementation.Result?.Data is ISnapshot snapshot))
                    {
                        return false;
                    }

                    snapshotContents = snapshot.SnapshotContents;
                    // The data is serialized as compact JSON and stored as UTF-8 bytes. GetData
                    // reads it back with the same encoding.
                    string dataToSave = Newtonsoft.Json.JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None);
                    // When WriteBytes returns false nothing is committed, and the method returns
                    // false.
                    if (snapshotContents.WriteBytes(Encoding.UTF8.GetBytes(dataToSave)))
                    {
                        ISnapshotMetadataChange metadataChange = new SnapshotMetadataChangeBuilder()
                             .SetDescription("saved_data")
                             .Build();

                        GoogleTaskImplementation<SnapshotMetadataChange, ApiException> commitTaskImplementation = new GoogleTaskImplementation<SnapshotMetadataChange, ApiException>();
                        // CommitAndClose takes ownership of the snapshot. The finally block still
                        // closes snapshotContents and disposes the client on every path, including
                        // the early returns inside the try.
                        snapshotsClient.CommitAndClose(snapshot, metadataChange)
                            .AddOnFailureListener(commitTaskImplementation)
                            .AddOnSuccessListener(commitTaskImplementation);
                        success = await commitTaskImplementation.TaskCompletionSource.Task;
                        if (!success && commitTaskImplementation.Exception != null)
                        {
                            ApiException e = commitTaskImplementation.Exception;
                            Crashes.TrackError(e, new Dictionary<string, string>()
                            {
                                { "ACCOUNT_SAVE_DATA_COMMIT", scope.ToString() }
                            });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                success = false;
                Crashes.TrackError(e, new Dictionary<string, string>()
                {
                    { "ACCOUNT_SAVE_DATA", scope.ToString() }
                });
            }
            finally
            {
                snapshotContents?.Close();
                snapshotsClient?.Dispose();
            }
            return success;
        }

        /// <summary>
        /// Tries to get the data in the account manager.
        /// </summary>
        /// <typeparam name="T">The type of data to be get.</typeparam>
        /// <param name="scope">The save data scope.</param>
        /// <returns>Returns the Task to tell when it has finished with the data that was saved in the account manager.</returns>
        public async Task<T> GetData<T>(AccountManagerSavedDataScopes scope) where T : SavedData
        {
            if (!IsSignedIn || Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                return null;
            }

            SnapshotsClient snapshotsClient = null;
            ISnapshotContents snapshotContents = null;
            T result = null;

            GoogleTaskImplementation<SnapshotsClient.DataOrConflict, ApiException> accountDataImplementation = new GoogleTaskImplementation<SnapshotsClient.DataOrConflict, ApiException>();
            
            try
            {
                snapshotsClient = GamesClass.GetSnapshotsClient(activity, GoogleSignIn.GetLastSignedInAccount(activity));
                if (snapshotsClient == null)
                {
                    return null;
                }

                snapshotsClient.Open(savedDataFiles[scope], true, SnapshotsClient.ResolutionPolicyMostRecentlyModified)
                    .AddOnFailureListener(accountDataImplementation)
                    .AddOnSuccessListener(accountDataImplementation);
                bool success = await accountDataImplementation.TaskCompletionSource.Task;
                if(!success && accountDataImplementation.Exception != null)
                {
                    ApiException e = accountDataImplementation.Exception;
                    Crashes.TrackError(e, new Dictionary<string, string>()
                    {
                        { "ACCOUNT_GET_DATA_OPEN", scope.ToString() }
                    });
                }

                if (success)
                {
                    // The data is cast to SnapshotEntity, not ISnapshot as in SaveData. Any other
                    // implementation therefore yields null here.
                    snapshotContents = (accountDataImplementation.Result?.Data as SnapshotEntity)?.SnapshotContents;
                    if (snapshotContents == null)
                    {
                        return null;
                    }

                    string json = Encoding.UTF8.GetString(snapshotContents.ReadFully());

                    // A file that has just been created is empty, so an empty or whitespace
                    // payload counts as "no saved data" and does not reach the deserializer.
                    if (string.IsNullOrWhiteSpace(json))
                    {
                        result = null;
                    }
                    else
                    {
                        // A JSON parse failure lands in the catch below, and the caller receives
                        // null, the same as when nothing has been saved.
                        result = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
                    }
                }
            }
            catch (Exception e)
            {
                result = null;
                Crashes.TrackError(e, new Dictionary<string, string>()
                {
                    { "ACCOUNT_GET_DATA", scope.ToString() }
                });
            }
            finally
            {
                snapshotContents?.Close();
                snapshotsClient?.Dispose();
            }

            return result;
        }


        /// <summary>
        /// Tries to remove the data in the account manager.
        /// </summary>
        /// <param name="scope">The save data scope.</param>
        /// <returns>Returns the Task to tell when it has finished.</returns>
        public async Task<bool> RemoveData(AccountManagerSavedDataScopes scope)
        {
            if (!IsSignedIn || Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                return false;
            }

            SnapshotsClient snapshotsClient = null;
            ISnapshotContents snapshotContents = null;
            bool success = false;

            GoogleTaskImplementation<SnapshotsClient.DataOrConflict, ApiException> accountDataImplementation = new GoogleTaskImplementation<SnapshotsClient.DataOrConflict, ApiException>();

            try
            {
                snapshotsClient = GamesClass.GetSnapshotsClient(activity, GoogleSignIn.GetLastSignedInAccount(activity));
                if (snapshotsClient == null)
                {
                    return false;
                }

                // Opening with create set to true means removing a file that never existed first
                // creates it and then deletes it.
                snapshotsClient.Open(savedDataFiles[scope], true, SnapshotsClient.ResolutionPolicyMostRecentlyModified)
                    .AddOnFailureListener(accountDataImplementation)
                    .AddOnSuccessListener(accountDataImplementation);
                bool opened = await accountDataImplementation.TaskCompletionSource.Task;
                if (!opened && accountDataImplementation.Exception != null)
                {
                    ApiException e = accountDataImplementation.Exception;
                    Crashes.TrackError(e, new Dictionary<string, string>()
                    {
                        { "ACCOUNT_REMOVE_DATA_OPEN", scope.ToString() }
                    });
                }

                if (opened)
                {
                    if (!(accountDataImplementation.Result?.Data is SnapshotEntity entity))
                    {
                        return false;
                    }

                    snapshotContents = entity.SnapshotContents;
                    GoogleTaskImplementation<SnapshotMetadata, ApiException> deleteTaskImplementation = new GoogleTaskImplementation<SnapshotMetadata, ApiException>();
                    // Deletion goes through the metadata of the opened snapshot, so the file must
                    // be opened successfully before it can be removed.
                    snapshotsClient.Delete(entity.Metadata)
                            .AddOnFailureListener(deleteTaskImplementation)
                            .AddOnSuccessListener(deleteTaskImplementation);
                    success = await deleteTaskImplementation.TaskCompletionSource.Task;
                    if (!success && deleteTaskImplementation.Exception != null)
                    {
                        ApiException e = deleteTaskImplementation.Exception;
                        Crashes.TrackError(e, new Dictionary<string, string>()
                        {
                            { "ACCOUNT_REMOVE_DATA_DELETE", scope.ToString() }
                        });
                    }
                }
            }
            catch (Exception e)
            {
                success = false;
                Crashes.TrackError(e, new Dictionary<string, string>()
                {
                    { "ACCOUNT_REMOVE_DATA", scope.ToString() }
                });
            }
            finally
            {
                snapshotContents?.Close();
                snapshotsClient?.Dispose();
            }
            return success;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Event handler that runs when an Activity is started.
        /// </summary>
        public void OnActivityStarted()
        {
        }

        /// <summary>
        /// Event handler that runs when an Activity is stopped.
        /// </summary>
        public void OnActivityStopped()
        {
        }

        /// <summary>
        /// Event handler that runs when an Activity is destroyed.
        /// </summary>
        public void OnActivityDestroyed()
        {
            if (!IsSignedIn)
            {
                return;
            }
            // The cached state is cleared only while the account is still signed in, so that
            // SignIn can fetch the name again on the next activity.
            IsSigning = false;
            AccountSignedName = null;
        }

        /// <summary>
        /// Handles activity results.
        /// </summary>
        /// <param name="requestCode">Request code for the activity.</param>
        /// <param name="resultCode">Result code for the activity.</param>
        /// <param name="intent">The neccessary intent data for the result.</param>
        public async void OnActivityResult(int requestCode, Result resultCode, Intent intent)
        {
            // Results with any other request code are ignored, so this handler can share the
            // activity's result callback.
            if (requestCode == RC_SIGN_IN)
            {
                GoogleSignInResult result = Auth.GoogleSignInApi.GetSignInResultFromIntent(intent);
                if (result != null && result.IsSuccess)
                {
                    Analytics.TrackEvent("SIGN IN", new Dictionary<string, string>()
                    {
                        { "TYPE", "Interactively" }
                    });

                    // A revoked permission here can prompt once more through GetAccountName before
                    // the name is known.
                    AccountSignedName = await GetAccountName(result.SignInAccount);

                    IsSigning = false;
                    SignedIn?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    // Cleared on failure too, so GetAccountName's wait loop ends at once.
                    IsSigning = false;
                    SignInFail?.Invoke(this, SignInFailReason.Other);
                }
            }
        }

        /// <summary>
        /// Helper method to get the name of the account.
        /// </summary>
        /// <param name="account">The implementation of the Google Sign-In client account.</param>
        /// <returns>Returns the Task to tell when it has finished with the account name.</returns>
        private async Task<string> GetAccountName(GoogleSignInAccount account)
        {
            if (account == null)
            {
                return null;
            }

            GoogleTaskImplementation<PlayerEntity, ApiException> taskImplementation = new GoogleTaskImplementation<PlayerEntity, ApiException>();

            Android.Gms.Tasks.Task task = GamesClass.GetPlayersClient(activity, account)?.GetCurrentPlayer();
            if (task == null)
            {
                return null;
            }

            // The failure listener is attached twice; the completion source resolves only once, so
            // the second attachment adds no extra result.
            task.AddOnFailureListener(taskImplementation).AddOnFailureListener(taskImplementation).AddOnSuccessListener(taskImplementation);
            bool success = await taskImplementation.TaskCompletionSource.Task;

            // A status of SIGN_IN_REQUIRED means the games permission was revoked, and this is the
            // only failure that leads to another prompt. Any other failure returns null.
            if (!success 
                && taskImplementation.Exception != null 
                && taskImplementation.Exception.StatusCode == SIGN_IN_REQUIRED
                && currentGetAccountNameTry < MAX_GET_ACCOUNT_NAME_TRY)
            {
                // The counter caps the re-prompt at MAX_GET_ACCOUNT_NAME_TRY, so with the value 1
                // the user is asked to sign in again at most once before the recursive call gives
                // up. It is reset below on every exit that reaches that line.
                currentGetAccountNameTry++;
                SignInInteractively();
                // Signing in interactively again returns immediately, so this polls every 100 ms
                // for up to 5000 ms until IsSigning clears. OnActivityResult clears it on either
                // result, and the name is then fetched once more for the last signed-in account.
                success = await TaskUtils.WaitTask(() => !IsSigning, 100, 5000);
                if (success)
                {
                    return await GetAccountName(GoogleSignIn.GetLastSignedInAccount(activity));
                }
            }
            // Reset here so the next sign-in gets its own retry, even after the recursive call has
            // succeeded.
            currentGetAccountNameTry = 0;
            return success ? taskImplementation.Result?.DisplayName : null;
        }
        #endregion
    }
}
