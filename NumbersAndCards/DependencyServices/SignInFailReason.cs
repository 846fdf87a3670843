/*
 * Why a sign-in failed, carried by IAccountManager's SignInFail event.
 */
namespace NumbersAndCards.DependencyServices
{
    public enum SignInFailReason
    {
        NoInternet,
        GooglePlayNotAvailable,
        Other
    }
}
