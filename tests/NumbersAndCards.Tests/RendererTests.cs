/*
 * Renders Xamarin.Forms elements with the Android renderers in a newly launched test app, then
 * drives the native views by calling layout and touch methods directly. Each test checks the
 * native state or the element events, which Draggable records as text so a whole sequence can be
 * compared in order.
 */
using System.Collections.Generic;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using NumbersAndCards.DependencyServices;
using NumbersAndCards.Droid.UIComponents;
using NumbersAndCards.UIComponents;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using View = Android.Views.View;

namespace NumbersAndCards.Tests
{
    public class RendererTests
    {
        /// <summary>
        /// Every call launches a new test app, which finishes any earlier activity, and builds the
        /// renderer in the new activity.
        /// </summary>
        private static IVisualElementRenderer Render(VisualElement element)
        {
            var host = TestApp.Launch();
            return Platform.CreateRendererWithContext(element, host.Activity);
        }

        /// <summary>
        /// Passes one synthetic event, with zero times and no meta state, straight to the view's
        /// own touch handler rather than through its parent.
        /// </summary>
        private static void Touch(View view, MotionEventActions action, float x, float y)
        {
            view.OnTouchEvent(MotionEvent.Obtain(0, 0, action, x, y, 0));
        }

        private static (DraggableView Element, View View, List<string> Events) Draggable()
        {
            var element = new DraggableView();
            var view = Render(element).View;
            // The empty sibling added after the view lets a test see the view moved to the last
            // child; the layout puts its top-left corner at 100,100.
            var parent = new ViewGroup(view.Context);
            parent.AddView(view);
            parent.AddView(new View(view.Context));
            view.Layout(100, 100, 200, 200);
            var events = new List<string>();
            element.DragStart += (s, p) => events.Add($"start {p.X},{p.Y}");
            element.DragPositionUpdated += (s, p) => events.Add($"at {p.X},{p.Y}");
            element.DragEnd += (s, p) => events.Add($"end {p.X},{p.Y}");
            element.Tapped += (s, e) => events.Add("tap");
            return (element, view, events);
        }

        [Fact]
        public void LabelsAndEntriesTakeTheirFontFamily()
        {
            var label = new Label { FontFamily = "serif", Text = "Score" };
            var labelControl = ((CustomLabelRenderer)Render(label)).Control;
            var entryControl = ((CustomEntryRenderer)Render(new Entry { FontFamily = "serif" })).Control;

            Assert.Equal("Score", labelControl.Text);
            // The same family gives one Typeface instance for both label and entry, a FontFamily
            // change on the live element updates the native control, and null falls back to
            // Typeface.Default.
            Assert.NotSame(Typeface.Default, labelControl.Typeface);
            Assert.Same(labelControl.Typeface, entryControl.Typeface);

            label.FontFamily = "monospace";
            Assert.NotSame(entryControl.Typeface, labelControl.Typeface);
            label.FontFamily = null;
            Assert.Same(Typeface.Default, labelControl.Typeface);
        }

        [Fact]
        public void ADraggedViewFollowsTheFingerAndATapPutsItBack()
        {
            var (element, view, events) = Draggable();
            var parent = view.Parent;

            // Down at 150,150 then a move to 180,210 shifts the view by 30,60, from 100,100 to
            // 130,160, and the drag raises it to the last child of its parent.
            Touch(view, MotionEventActions.Down, 150, 150);
            Touch(view, MotionEventActions.Move, 180, 210);
            Touch(view, MotionEventActions.Up, 180, 210);

            Assert.Equal(new[] { "start 100,100", "at 100,100", "at 130,160", "end 130,160", "at 130,160" }, events);
            Assert.Same(view, parent.GetChildAt(parent.ChildCount - 1));
            Assert.Equal(130, view.GetX());

            events.Clear();
            // A down and up at one point counts as a tap, and the expected events show the tap
            // sends the view back to 100,100.
            Touch(view, MotionEventActions.Down, 180, 210);
            Touch(view, MotionEventActions.Up, 180, 210);
            Assert.Equal(new[] { "start 130,160", "at 130,160", "end 130,160", "tap", "at 100,100" }, events);
            Assert.Equal(100, view.GetY());

            events.Clear();
            view.PerformLongClick();
            Touch(view, MotionEventActions.Down, 150, 150);
            Assert.Equal(new[] { "start 100,100", "at 100,100" }, events);
        }

        [Fact]
        public void TouchesFollowTheViewsSettings()
        {
            var (element, view, events) = Draggable();
            Touch(view, MotionEventActions.Down, 150, 150);
            // A move of 5 on each axis still ends in a tap with x at 100, while a move of 6 on one
            // axis does not.
            Touch(view, MotionEventActions.Move, 155, 145);
            Touch(view, MotionEventActions.Up, 155, 145);
            Assert.Contains("tap", events);
            Assert.Equal(100, view.GetX());

            events.Clear();
            Touch(view, MotionEventActions.Down, 150, 150);
            Touch(view, MotionEventActions.Move, 156, 150);
            Touch(view, MotionEventActions.Up, 156, 150);
            Assert.DoesNotContain("tap", events);

            events.Clear();
            // With dragging off, even a 40-point move gives only a tap; with input events off,
            // nothing is recorded.
            element.EnableDragging = false;
            Touch(view, MotionEventActions.Down, 150, 150);
            Touch(view, MotionEventActions.Move, 190, 190);
            Touch(view, MotionEventActions.Up, 190, 190);
            Assert.Equal(new[] { "tap" }, events);

            events.Clear();
            element.EnableInputEvent = false;
            Touch(view, MotionEventActions.Down, 150, 150);
            Touch(view, MotionEventActions.Up, 150, 150);
            Assert.Empty(events);

            element.EnableInputEvent = true;
            view.Dispose();
            Touch(view, MotionEventActions.Down, 150, 150);
            Assert.Empty(events);
        }

        [Fact]
        public void AResizableLabelShrinksItsTextToFit()
        {
            var label = new ResizableLabel { Text = "Hello world" };
            var renderer = (ResizableLabelRenderer)Render(label);
            var control = renderer.Control;

            // For a 100 by 200 layout the sizes are 18, 9 and 4 as the text grows, and 28 for Hi;
            // a height of 20 drops Hi to 15, so height limits the size too.
            renderer.Layout(0, 0, 100, 200);
            Assert.Equal(18, control.TextSize);

            label.Text = "Hello wonderful world";
            Assert.Equal(9, control.TextSize);

            label.Text = new string('x', 60);
            Assert.Equal(4, control.TextSize);

            var fits = (ResizableLabelRenderer)Render(new ResizableLabel { Text = "Hi" });
            fits.Layout(0, 0, 100, 200);
            Assert.Equal(28, fits.Control.TextSize);

            fits.Layout(0, 0, 100, 20);
            Assert.Equal(15, fits.Control.TextSize);
        }

        [Fact]
        public void ScreenCoordinatesAreInDensityIndependentUnits()
        {
            var label = new Label();
            // The expected values are half the pixel offsets, 300,800 becoming 150,400, which
            // matches a display density of 2 in the test app.
            Render(label).View.Layout(300, 800, 400, 850);

            var position = TestApp.Get<IScreenLocationFetcher>().GetScreenCoordinates(label);

            Assert.Equal(150, position.X);
            Assert.Equal(400, position.Y);
        }
    }
}
