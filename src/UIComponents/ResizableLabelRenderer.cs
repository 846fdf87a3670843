/*
 * Renders ResizableLabel so its text shrinks to fit. After text changes, size changes and changed
 * layouts, SupportResize lowers the native TextView's size one pixel at a time until two things
 * hold: the unwrapped text is narrower than the control, and the wrapped, centred text is shorter
 * than it. Text size only ever goes down and never grows back.
 */
using Android.Content;
using Android.Text;
using Android.Views;
using NumbersAndCards.Droid.UIComponents;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ResizableLabel = NumbersAndCards.UIComponents.ResizableLabel;
[assembly: ExportRenderer(typeof(ResizableLabel), typeof(ResizableLabelRenderer))]
namespace NumbersAndCards.Droid.UIComponents
{
    public class ResizableLabelRenderer : LabelRenderer
    {
        /// <summary>
        /// Floor in pixels: resizing stops once the text size is at or below this value.
        /// </summary>
        private readonly float MIN_TEXT_SIZE = 4;

        /// <summary>
        /// True only while a native control exists. Dispose clears it, so late text, size or layout
        /// callbacks do nothing.
        /// </summary>
        private bool enableSupportResize;

        public ResizableLabelRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            if (this.Control == null)
            {
                this.enableSupportResize = false;
                return;
            }
            this.enableSupportResize = true;
            // Removing before adding keeps a single subscription when the element changes on the
            // same control.
            this.Control.TextChanged -= this.OnTextChanged;
            this.Control.TextChanged += this.OnTextChanged;
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            base.OnLayout(changed, left, top, right, bottom);
            if (this.enableSupportResize & changed)
            {
                this.SupportResize(this.Control.Height, this.Control.Width);
            }
        }

        protected override void Dispose(bool disposing)
        {
            this.enableSupportResize = false;
            base.Dispose(disposing);
        }

        private void OnTextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            if (this.enableSupportResize)
            {
                this.SupportResize(this.Control.Height, this.Control.Width);
            }
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            if (this.enableSupportResize)
            {
                if (w != oldw || h != oldh)
                {
                    this.SupportResize(h, w);
                }
            }
        }


        private void SupportResize(int height, int width)
        {
            // Each recursion lowers the size by 1 px. For example, 20 px text that first fits at
            // 17 px recurses three times before returning.
            if (this.Control.TextSize <= this.MIN_TEXT_SIZE) { return; }
            // First check: the whole text measured on one line must be narrower than the available
            // width.
            if (this.Control.Paint.MeasureText(this.Control.Text) >= width)
            {
                this.SetTextSize(this.Control.TextSize - 1);
                this.SupportResize(height, width);
                return;
            }
            TextPaint textPaint = new TextPaint(Android.Graphics.PaintFlags.AntiAlias | Android.Graphics.PaintFlags.LinearText);
            textPaint.SetStyle(Android.Graphics.Paint.Style.Fill);
            textPaint.TextAlign = Android.Graphics.Paint.Align.Center;
            textPaint.TextSize = this.Control.TextSize;

            // Second check: the text is wrapped to the width with a line-spacing multiplier of 1
            // and no extra spacing, and its height is compared with the control's.
            var staticLayout = new StaticLayout(this.Control.Text, textPaint, width, Android.Text.Layout.Alignment.AlignCenter, 1, 0, false);
            if (staticLayout.Height >= height)
            {
                this.SetTextSize(this.Control.TextSize - 1);
                this.SupportResize(height, width);
                return;
            }
        }

        private void SetTextSize(float textSize)
        {
            // Pixel units match TextSize, which is also in pixels, so each step is exactly one
            // pixel.
            this.Control.SetTextSize(Android.Util.ComplexUnitType.Px, textSize);
            this.Control.RequestLayout();
            this.Control.Invalidate();
        }
    }
}
