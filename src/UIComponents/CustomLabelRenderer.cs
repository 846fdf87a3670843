/*
 * Replaces the default Android renderer for every Xamarin.Forms Label. It hands the native
 * TextView and the element's FontFamily to FontManager.Current.ChangeFont when an element is
 * attached, and again on each FontFamily change.
 */
using Android.Content;
using System.ComponentModel;
using NumbersAndCards.Droid.UIComponents;
using RendererLabel = Xamarin.Forms.Label;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(RendererLabel), typeof(CustomLabelRenderer))]
namespace NumbersAndCards.Droid.UIComponents
{
    public class CustomLabelRenderer : LabelRenderer
    {
        public CustomLabelRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<RendererLabel> e)
        {
            base.OnElementChanged(e);
            // On detach, or before the native control is created, there is nothing to apply the
            // font to, so the call is skipped.
            if (this.Control == null || this.Element == null) { return; }
            FontManager.Current.ChangeFont(this.Control, this.Element.FontFamily);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (this.Control == null || this.Element == null) { return; }
            // Other property changes are left entirely to the base renderer, which has already run
            // above.
            if (e.PropertyName == RendererLabel.FontFamilyProperty.PropertyName)
            {
                FontManager.Current.ChangeFont(this.Control, this.Element.FontFamily);
            }
        }
    }
}
