/*
 * Tests and raises the HSV value of colors given as ints, as double arrays in the 0–1 range, or as
 * Vec4f. The double and Vec4f overloads truncate to 0–255 ints, call the int versions, and scale
 * back, passing alpha through untouched.
 */
using Vintagestory.API.MathTools;

using BlockOverlay.Extensions;

namespace BlockOverlay.Util
{
    internal static class ColorUtils
    {
        public static bool ColorAboveHSVThreshold(int r, int g, int b, byte hsvThreshold = 110)
        {
            var hsv = ColorUtil.RgbToHsvInts(r, g, b);

            return hsv[2] > hsvThreshold;
        }

        public static int[] RaiseColorValueToThreshold(int r, int g, int b, byte vThreshold)
        {
            var hsv = ColorUtil.RgbToHsvInts(r, g, b);

            // Colors at or above the threshold keep their exact RGB. Darker ones keep hue and
            // saturation and take the threshold as their value, so a threshold of 110 lifts value
            // 40 to 110.
            if (hsv[2] >= vThreshold)
                return [r, g, b];

            return ColorUtil.Hsv2RgbInts(hsv[0], hsv[1], vThreshold);
        }
        public static bool ColorAboveHSVThreshold(double[] rgb, byte hsvThreshold = 110)
        {
            return ColorAboveHSVThreshold((int)(rgb[0] * 255), (int)(rgb[1] * 255), (int)(rgb[2] * 255), hsvThreshold);
        }

        public static double[] RaiseColorValueToThreshold(double[] rgba, byte hsvThreshold = 110)
        {
            // Casting truncates rather than rounds, so 0.999 becomes 254.
            var newRgb = RaiseColorValueToThreshold((int)(rgba[0] * 255), (int)(rgba[1] * 255), (int)(rgba[2] * 255), hsvThreshold);

            return new[] { newRgb[0] / 255.0, newRgb[1] / 255.0, newRgb[2] / 255.0, rgba[3] };
        }
        public static Vec4f RaiseColorValueToThreshold(Vec4f rgba, byte vThreshold)
        {
            var newRgba = RaiseColorValueToThreshold(rgba.ToDoubles(), vThreshold);

            return new((float)newRgba[0], (float)newRgba[1], (float)newRgba[2], (float)newRgba[3]);
        }
    }
}
