/*
 * Converts an XColor into an Android Color, channel for channel.
 */
using Android.Graphics;

namespace Quasatix.Xamatron.Droid
{
    static class ExtensionMethods
    {
        public static Color ToColor(this XColor color) {
            return new Color(color.R, color.G, color.B, color.A);
        }
    }
}
