/*
 * Reads the achievements as AchievementModel items, opens their view, and unlocks one Achievements
 * value or adds steps to it, each call reporting its outcome asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NumbersAndCards.Models;

namespace NumbersAndCards.DependencyServices
{
    public interface IAchievementsManager
    {
        Task<List<AchievementModel>> GetAchievements();
        Task<bool> OpenAchievementsView();
        Task<bool> Unlock(Achievements achievement);
        Task<bool> Increment(Achievements achievement, int value);
    }
}
