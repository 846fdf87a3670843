/*
 * Returns a Xamarin.Forms element's on-screen position in density-independent units.
 */
using System.Drawing;
using NumbersAndCards.DependencyServices;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Dependency(typeof(NumbersAndCards.Droid.DependencyImpl.AndroidScreenLocationFetcher))]
namespace NumbersAndCards.Droid.DependencyImpl
{
    public class AndroidScreenLocationFetcher : IScreenLocationFetcher
    {
        public PointF GetScreenCoordinates(VisualElement element)
        {
            var view = Platform.GetRenderer(element).View;
            var position = new int[2];

            float density = view.Context.Resources.DisplayMetrics.Density;

            view.GetLocationOnScreen(position);
            // GetLocationOnScreen fills in pixels, and dividing by density converts them; for
            // example, x = 300 px at density 2.0 gives 150.
            return new PointF(position[0] / density, position[1] / density);
        }
    }
}
