using System;
using System.Threading.Tasks;

namespace NumbersAndCards.DependencyServices
{
    /// <summary>
    /// Signs the player in to the platform's game account and keeps the saved data in its cloud.
    /// </summary>
    public interface IAccountManager
    {
        event EventHandler SigningIn;
        event EventHandler SignedIn;
        event EventHandler<SignInFailReason> SignInFail;
        event EventHandler SignedOut;

        bool IsSignedIn { get; }
        bool IsSigning { get; }
        string AccountSignedName { get; }

        Task SignIn();
        Task<bool> SignInSilently();
        void SignInInteractively();
        void SignOut();

        Task<bool> SaveData<T>(AccountManagerSavedDataScopes scope, T data) where T : SavedData;
        Task<T> GetData<T>(AccountManagerSavedDataScopes scope) where T : SavedData;
        Task<bool> RemoveData(AccountManagerSavedDataScopes scope);
    }
}
