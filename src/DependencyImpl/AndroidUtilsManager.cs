/*
 * Closes the app. Initialize must first supply a MainActivity, which ExitApp casts and flags with
 * NeedKillActivity before calling Finish.
 */
using Android.App;
using NumbersAndCards.DependencyServices;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(NumbersAndCards.Droid.DependencyImpl.AndroidUtilsManager))]
namespace NumbersAndCards.Droid.DependencyImpl
{
    public class AndroidUtilsManager : IAppUtils
    {
        private Activity activity;

        public void Initialize(Activity activity)
        {
            this.activity = activity;
        }

        public void ExitApp()
        {
            (activity as MainActivity).NeedKillActivity = true;

            activity?.Finish();
        }
    }
}
