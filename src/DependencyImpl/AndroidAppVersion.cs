/*
 * Reads the installed package's version name and version code from Android's package manager,
 * returning null or 0 when no application context exists.
 */
using Android.App;
using Android.Content;
using NumbersAndCards.DependencyServices;
using Xamarin.Forms;

[assembly: Dependency(typeof(NumbersAndCards.Droid.DependencyImpl.AndroidAppVersion))]
namespace NumbersAndCards.Droid.DependencyImpl
{
    public class AndroidAppVersion : IAppVersion
    {
        public string GetVersion()
        {
            var info = GetPackageInfo();
            return (info != null) ? info.VersionName : null;
        }

        public int GetBuild()
        {
            var info = GetPackageInfo();
            return (info != null) ? info.VersionCode : 0;
        }

        private Android.Content.PM.PackageInfo GetPackageInfo()
        {
            var context = Android.App.Application.Context;
            if (context == null)
                return null;

            // Flags of 0 request no extra package details; only the version fields are read.
            return context.PackageManager.GetPackageInfo(context.PackageName, 0);
        }
    }
}
