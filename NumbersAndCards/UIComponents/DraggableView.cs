using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace NumbersAndCards.UIComponents
{
    /// <summary>
    /// A view that the player can drag or tap. The platform renderer reports the gestures through
    /// the methods below, and each raises its event for the game.
    /// </summary>
    public class DraggableView : ContentView
    {
        public event EventHandler<Point> DragStart;
        public event EventHandler<Point> DragEnd;
        public event EventHandler<Point> DragPositionUpdated;
        public event EventHandler Tapped;

        public bool EnableDragging { get; set; } = true;

        /// <summary>
        /// When false, touches are left to the platform and neither drag nor tap the view.
        /// </summary>
        public bool EnableInputEvent { get; set; } = true;

        public bool BringToFrontWhenDrag { get; set; } = true;

        /// <summary>
        /// Set by the renderer: puts the view back where it first sat.
        /// </summary>
        public ICommand RestorePositionCommand { get; set; }

        public void DragStarted(Point position)
        {
            DragStart?.Invoke(this, position);
        }

        public void DragEnded(Point position)
        {
            DragEnd?.Invoke(this, position);
        }

        public void UpdateDragPos(double x, double y)
        {
            DragPositionUpdated?.Invoke(this, new Point(x, y));
        }

        public void Tap()
        {
            Tapped?.Invoke(this, EventArgs.Empty);
        }
    }
}
