/*
 * Submits a score to the leaderboard and opens its view, each reporting success.
 */
using System.Threading.Tasks;

namespace NumbersAndCards.DependencyServices
{
    public interface ILeaderboardManager
    {
        Task<bool> AddScore(long score);
        Task<bool> OpenLeaderboardView();
    }
}
