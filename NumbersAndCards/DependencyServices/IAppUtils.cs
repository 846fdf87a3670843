/*
 * Lets shared code close the app through a platform implementation.
 */
namespace NumbersAndCards.DependencyServices
{
    public interface IAppUtils
    {
        void ExitApp();
    }
}
