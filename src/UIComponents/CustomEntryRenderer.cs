/*
 * Replaces the default Android renderer for every Xamarin.Forms Entry. It passes the native
 * control and the element's FontFamily to FontManager.Current.ChangeFont once when an element is
 * attached, and again whenever FontFamily changes.
 */
using Android.Content;
using System.ComponentModel;
using Xamarin.Forms.Platform.Android;
using RendererEntry = Xamarin.Forms.Entry;

[assembly: Xamarin.Forms.ExportRenderer(typeof(RendererEntry), typeof(NumbersAndCards.Droid.UIComponents.CustomEntryRenderer))]
namespace NumbersAndCards.Droid.UIComponents
{
    public class CustomEntryRenderer : EntryRenderer
    {
        public CustomEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<RendererEntry> e)
        {
            base.OnElementChanged(e);
            // When the element is detached, or before the native control exists, there is nothing
            // to style, so the font call is skipped.
            if (this.Control == null || this.Element == null) { return; }
            FontManager.Current.ChangeFont(this.Control, this.Element.FontFamily);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (this.Control == null || this.Element == null) { return; }
            // Only FontFamily changes re-apply the font. The base handler runs first, so the
            // control already reflects the new value.
            if (e.PropertyName == RendererEntry.FontFamilyProperty.PropertyName)
            {
                FontManager.Current.ChangeFont(this.Control, this.Element.FontFamily);
            }
        }
    }
}
