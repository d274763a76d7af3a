/*
 * A XAML markup extension giving an opaque color, with each channel drawn at random, every time an
 * attribute uses it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraLia.Helpers
{
    /// <summary>
    /// {markupExtensions:RandomColor}: a new random color at each use.
    /// </summary>
    public class RandomColorExtension : IMarkupExtension<Color>
    {
        static readonly Random random = new Random();

        public Color ProvideValue(IServiceProvider serviceProvider)
        {
            // Next(256) returns 0 to 255, covering the full channel range.
            return Color.FromRgb(random.Next(256), random.Next(256), random.Next(256));
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
