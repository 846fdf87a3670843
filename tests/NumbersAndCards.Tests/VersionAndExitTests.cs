/*
 * Launches the app and checks the version and build that the app version service reports, and that
 * exiting finishes MainActivity and sets its NeedKillActivity flag.
 */
using NumbersAndCards.DependencyServices;
using NumbersAndCards.Droid;
using Xunit;

namespace NumbersAndCards.Tests
{
    public class VersionAndExitTests
    {
        [Fact]
        public void TheVersionComesFromTheManifest()
        {
            TestApp.Launch();
            var version = TestApp.Get<IAppVersion>();

            Assert.Equal("1.0", version.GetVersion());
            Assert.Equal(1, version.GetBuild());
        }

        [Fact]
        public void ExitFinishesTheActivityAndAsksToEndTheProcess()
        {
            var host = TestApp.Launch();

            TestApp.Get<IAppUtils>().ExitApp();

            var activity = (MainActivity)host.Activity;
            Assert.True(activity.IsFinishing);
            Assert.True(activity.NeedKillActivity);
        }
    }
}
