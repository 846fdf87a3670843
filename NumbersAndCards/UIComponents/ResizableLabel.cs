using Xamarin.Forms;

namespace NumbersAndCards.UIComponents
{
    /// <summary>
    /// A label whose text shrinks until it fits its bounds.
    /// </summary>
    public class ResizableLabel : Label
    {
    }
}
