using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Gms.Common;
using Android.Gms.Games.Achievement;
using NumbersAndCards.DependencyServices;
using NumbersAndCards.Models;
using Xunit;

namespace NumbersAndCards.Tests
{
    public class AchievementsAndLeaderboardTests
    {
        /// <summary>
        /// The app is expected to post its scores under this id, so PlayServices.Leaderboards is
        /// keyed by it.
        /// </summary>
        private const string LeaderboardId = "YOUR_LEADERBOARD_ID";

        /// <summary>
        /// The seeding registers one achievement with no steps and one with 10 steps. It also
        /// registers one whose id the app's map does not contain, so GetAchievements can be checked
        /// for dropping it. The leaderboard starts at 0.
        /// </summary>
        private static async Task<ActivityHost> LaunchSignedIn()
        {
            var host = TestApp.Launch();
            PlayServices.AddAchievement("YOUR_ACHIEVEMENT_ID_01", "Beginner", "Play a game");
            PlayServices.AddAchievement("YOUR_ACHIEVEMENT_ID_15", "Maniac", "Play 10 games", 10);
            PlayServices.AddAchievement("AN_ID_NOT_IN_THE_MAP", "Other", "Not the game's");
            PlayServices.Leaderboards[LeaderboardId] = 0;
            await TestApp.SignIn();
            return host;
        }

        [Fact]
        public async Task AchievementsUnlockAndIncrement()
        {
            var host = await LaunchSignedIn();
            var achievements = TestApp.Get<IAchievementsManager>();

            var loaded = await achievements.GetAchievements();
            // Only the two mapped ids come back, in this order. The unmapped one is left out.
            Assert.Equal(new[] { Achievements.BEGGINER_PLAYER, Achievements.MANIAC }, loaded.Select(x => x.Achievement));
            Assert.All(loaded, x => Assert.True(x.IsLocked));
            Assert.Equal("Beginner", loaded[0].Name);

            Assert.True(await achievements.Unlock(Achievements.BEGGINER_PLAYER));
            // Four of ten steps leave MANIAC locked. Adding 6 more reaches 4 + 6 = 10, which
            // unlocks it.
            Assert.True(await achievements.Increment(Achievements.MANIAC, 4));
            loaded = await achievements.GetAchievements();
            Assert.False(loaded[0].IsLocked);
            Assert.Equal(4, loaded[1].CurrentSteps);
            Assert.True(loaded[1].IsLocked);

            Assert.True(await achievements.Increment(Achievements.MANIAC, 6));
            Assert.False((await achievements.GetAchievements())[1].IsLocked);

            Assert.True(await achievements.OpenAchievementsView());
            Assert.Equal(9003, host.OpenedScreens.Last().RequestCode);
            host.CloseScreen();
        }

        [Fact]
        public async Task LeaderboardKeepsTheBestScore()
        {
            var host = await LaunchSignedIn();
            var leaderboard = TestApp.Get<ILeaderboardManager>();

            // The lower score of 80 does not replace 120.
            Assert.True(await leaderboard.AddScore(120));
            Assert.True(await leaderboard.AddScore(80));
            Assert.Equal(120, PlayServices.Leaderboards[LeaderboardId]);

            Assert.True(await leaderboard.OpenLeaderboardView());
            Assert.Equal(9004, host.OpenedScreens.Last().RequestCode);
        }

        [Fact]
        public async Task CallsThatTheBackEndRefusesGiveFalse()
        {
            await LaunchSignedIn();
            var achievements = TestApp.Get<IAchievementsManager>();

            // GURU was never registered, and BEGGINER_PLAYER was added without a step count. The
            // back end refuses both calls, and each gives false.
            Assert.False(await achievements.Unlock(Achievements.GURU));
            Assert.False(await achievements.Increment(Achievements.BEGGINER_PLAYER, 1));
            // One failed call makes GetAchievements return an empty list rather than throw.
            PlayServices.FailNextCalls(7);
            Assert.Empty(await achievements.GetAchievements());

            // With no leaderboard registered, AddScore gives false.
            PlayServices.Leaderboards.Clear();
            Assert.False(await TestApp.Get<ILeaderboardManager>().AddScore(10));
        }

        [Fact]
        public async Task AReconnectRequestSignsInAgainAndRetriesOnce()
        {
            var host = await LaunchSignedIn();
            var achievements = TestApp.Get<IAchievementsManager>();
            const int Reconnect = 26502;

            // Every sign-in opens a screen with code 9001, so counting those screens counts
            // sign-ins. One Reconnect failure triggers a second sign-in, and the retry succeeds.
            PlayServices.FailNextCalls(Reconnect);
            Assert.True(await achievements.Unlock(Achievements.BEGGINER_PLAYER));
            Assert.Equal(2, host.OpenedScreens.Count(x => x.RequestCode == 9001));

            // Two Reconnect failures in a row fail the retry as well. The call then gives false
            // after one more sign-in, with no second retry.
            PlayServices.FailNextCalls(Reconnect, Reconnect);
            Assert.False(await achievements.Increment(Achievements.MANIAC, 1));
            Assert.Equal(3, host.OpenedScreens.Count(x => x.RequestCode == 9001));

            PlayServices.FailNextCalls(Reconnect);
            // The leaderboard takes the same path: after one Reconnect failure its retry posts 50
            // over the starting 0.
            Assert.True(await TestApp.Get<ILeaderboardManager>().AddScore(50));
            Assert.Equal(50, PlayServices.Leaderboards[LeaderboardId]);
        }

        [Fact]
        public async Task NothingIsSentWhileSignedOut()
        {
            var host = await LaunchSignedIn();
            TestApp.Get<IAccountManager>().SignOut();
            var achievements = TestApp.Get<IAchievementsManager>();
            var leaderboard = TestApp.Get<ILeaderboardManager>();

            Assert.False(await achievements.Unlock(Achievements.BEGGINER_PLAYER));
            Assert.False(await achievements.Increment(Achievements.MANIAC, 1));
            Assert.False(await achievements.OpenAchievementsView());
            Assert.False(await leaderboard.AddScore(10));
            Assert.False(await leaderboard.OpenLeaderboardView());
            // The achievement is still Revealed and the host holds only the sign-in screen. So
            // nothing reached the back end, and neither view opened.
            Assert.Equal(AchievementState.Revealed, PlayServices.Achievements["YOUR_ACHIEVEMENT_ID_01"].State);
            Assert.Single(host.OpenedScreens);
        }
    }
}
