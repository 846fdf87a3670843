using System.Collections.Generic;
using Android.Graphics;
using Android.Widget;

namespace NumbersAndCards.Droid.UIComponents
{
    /// <summary>
    /// Gives text controls the typeface of a font family, creating one typeface for each family.
    /// </summary>
    public class FontManager
    {
        private readonly Dictionary<string, Typeface> typefaces = new Dictionary<string, Typeface>();

        public static FontManager Current { get; } = new FontManager();

        /// <summary>
        /// A null or empty family gives the default typeface.
        /// </summary>
        public void ChangeFont(TextView control, string fontFamily)
        {
            if (string.IsNullOrEmpty(fontFamily))
            {
                control.Typeface = Typeface.Default;
                return;
            }
            if (!this.typefaces.TryGetValue(fontFamily, out var typeface))
            {
                typeface = Typeface.Create(fontFamily, TypefaceStyle.Normal);
                this.typefaces[fontFamily] = typeface;
            }
            control.Typeface = typeface;
        }
    }
}
