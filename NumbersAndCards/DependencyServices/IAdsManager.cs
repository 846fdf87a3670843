using System;

namespace NumbersAndCards.DependencyServices
{
    public interface IAdsManager
    {
        /// <summary>
        /// Carries the reward amount of the ad that was watched to the end.
        /// </summary>
        event EventHandler<int> AdRewarded;
        event EventHandler AdFailed;
        event EventHandler AdClosed;

        void ShowAds();
    }
}
