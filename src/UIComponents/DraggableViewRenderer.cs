/*
 * Renders DraggableView by moving the native view under the finger and reporting drag start, end,
 * position and taps back to the Forms element. A long click or a touch down records the view's
 * first position once, and RestorePositionCommand snaps back to it. The long-click handler and
 * OnTouchEvent share touchedDown, so only one of them raises DragStarted per gesture. Move and Up
 * depend on the offsets stored at Down.
 */
using Android.Content;
using Android.Views;
using Microsoft.AppCenter.Crashes;
using NumbersAndCards.UIComponents;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Xamarin.Forms.View;

[assembly: ExportRenderer(typeof(DraggableView), typeof(NumbersAndCards.Droid.UIComponents.DraggableViewRenderer))]
namespace NumbersAndCards.Droid.UIComponents
{
    public class DraggableViewRenderer : VisualElementRenderer<View>
    {
        /// <summary>
        /// Distance, in the same pixel units as GetX and RawX, that the view must sit from its
        /// original position to count as a drag rather than a tap. For example, an original X of
        /// 100 with a new X of 104 is still a tap, while 106 is a move.
        /// </summary>
        private const float MIN_DELTA_MOVING_TAP = 5f;

        /// <summary>
        /// Captured only once by SetOriginalCoords and never cleared, so every later drag and every
        /// restore refers back to the very first position.
        /// </summary>
        private float? originalX;
        private float? originalY;
        /// <summary>
        /// Offset between the finger's raw position and the view's position at touch down. For
        /// example, a touch at 300 with the view at 250 gives dX 50, so a move to 320 puts the view
        /// at 270 instead of jumping under the finger.
        /// </summary>
        private float dX;
        private float dY;
        private bool touchedDown;
        private bool isMoved;
        private bool isDisposed;

        public DraggableViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<View> e)
        {
            base.OnElementChanged(e);
            // Unsubscribing from the old element keeps a reused renderer from handling each long
            // click twice.
            if (e.OldElement != null)
            {
                this.LongClick -= HandleLongClick;
            }
            if (e.NewElement == null) { return; }
            // The restore command does nothing until original coordinates have been captured by a
            // long click or a touch down.
            this.LongClick += HandleLongClick;
            (this.Element as DraggableView).RestorePositionCommand = new Command(
                () =>
                {
                    if (this.originalX.HasValue && this.originalY.HasValue)
                    {
                        this.SetX(this.originalX.Value);
                        this.SetY(this.originalY.Value);
                    }
                });
        }



        private void HandleLongClick(object sender, Android.Views.View.LongClickEventArgs e)
        {
            var draggableView = this.Element as DraggableView;
            this.SetOriginalCoords();
            // Whichever of long click and touch down arrives first raises DragStarted; the
            // touchedDown check makes the other one only set the flag.
            if (!this.touchedDown && draggableView.EnableDragging)
            {
                this.BringToFrontView();
                draggableView.DragStarted(new Point(this.GetX(), this.GetY()));
            }
            touchedDown = true;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
        }

        private void SetOriginalCoords()
        {
            if (!this.originalX.HasValue || !this.originalY.HasValue)
            {
                this.originalX = this.GetX();
                this.originalY = this.GetY();
            }
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // After disposal, events are consumed without touching Element.
            if (isDisposed) { return true; }
            var draggableView = this.Element as DraggableView;
            // Multi-touch gestures, or a disabled EnableInputEvent, bypass all drag and tap
            // handling.
            if (e.PointerCount > 1 || !draggableView.EnableInputEvent)
            {
                return base.OnTouchEvent(e);
            }
            var touchX = e.RawX;
            var touchY = e.RawY;
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    this.SetOriginalCoords();
                    if (!this.touchedDown && draggableView.EnableDragging)
                    {
                        this.BringToFrontView();
                        draggableView.DragStarted(new Point(this.GetX(), this.GetY()));
                    }
                    this.touchedDown = true;
                    this.dX = touchX - this.GetX();
                    this.dY = touchY - this.GetY();
                    break;

                case MotionEventActions.Move:
                    if (this.touchedDown && draggableView.EnableDragging)
                    {
                        var newX = touchX - dX;
                        var newY = touchY - dY;
                        this.SetX(newX);
                        this.SetY(newY);
                        // Distance is measured from the original position, not from the touch-down
                        // point. A view dragged back near its origin therefore counts as a tap
                        // again.
                        this.isMoved = Math.Abs(this.originalX.Value - newX) > MIN_DELTA_MOVING_TAP ||
                                      Math.Abs(this.originalY.Value - newY) > MIN_DELTA_MOVING_TAP;
                    }
                    else
                    {
                        this.isMoved = false;
                    }
                    break;

                case MotionEventActions.Up:
                    if (this.touchedDown && draggableView.EnableDragging)
                    {
                        draggableView.DragEnded(new Point(this.GetX(), this.GetY()));
                    }
                    // A tap needs only touchedDown, so it fires even when dragging is disabled.
                    // With dragging enabled, DragEnded is raised before the position is restored
                    // and Tap is called.
                    if (this.touchedDown && !this.isMoved)
                    {
                        draggableView.RestorePositionCommand.Execute(null);
                        draggableView.Tap();
                    }
                    this.isMoved = false;
                    this.touchedDown = false;
                    break;

                case MotionEventActions.Cancel:
                    this.isMoved = false;
                    this.touchedDown = false;
                    break;
            }

            // UpdateDragPos runs after every handled action, Down and Cancel included. An
            // exception from it or from the base handler is reported to App Center with a tag, and
            // the event is treated as consumed.
            try
            {
                if (draggableView.EnableDragging)
                {
                    draggableView.UpdateDragPos(this.GetX(), this.GetY());
                }
                return base.OnTouchEvent(e);
            }
            catch (Exception ex)
            {
                var dictionaryParams = new Dictionary<string, string>();
                dictionaryParams.Add("DRAGGABLE_VIEW_RENDERER_ONTOUCH", "OnTouch");
                Crashes.TrackError(ex, dictionaryParams);
            }
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            // The flag is set before base disposal, so touch events that arrive late return at the
            // top of OnTouchEvent.
            this.isDisposed = true;
            base.Dispose(disposing);
        }


        private void BringToFrontView()
        {
            var view = this.Element as DraggableView;
            // Raising the view is opt-in through BringToFrontWhenDrag on the element.
            if (!view.BringToFrontWhenDrag) { return; }
            this.BringToFront();
        }
    }
}
