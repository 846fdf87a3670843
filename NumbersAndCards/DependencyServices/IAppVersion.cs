/*
 * Reports the app's version text and its build number.
 */
namespace NumbersAndCards.DependencyServices
{
    public interface IAppVersion
    {
        string GetVersion();
        int GetBuild();
    }
}
