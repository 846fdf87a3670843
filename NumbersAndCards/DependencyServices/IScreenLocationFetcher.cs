using System.Drawing;
using Xamarin.Forms;

namespace NumbersAndCards.DependencyServices
{
    public interface IScreenLocationFetcher
    {
        /// <summary>
        /// The element's position on screen, in the units that Xamarin.Forms uses.
        /// </summary>
        PointF GetScreenCoordinates(VisualElement element);
    }
}
