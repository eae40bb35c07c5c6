/*
 * Draws a 24-pixel round dot texture in a given color, either as a solid disc or as a halo: an
 * outer ring around a small center dot. The result is returned as a platform bitmap. Colors whose
 * HSV value does not exceed the outline threshold are drawn with an edge in the -1 color value.
 */
using BlockOverlay.Extensions;

using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.Client;
using Vintagestory.Client.NoObf;

namespace BlockOverlay.Util
{
    internal static class TextureUtils
    {
        private const int TextureSize = 24;
        private const int NearSpacing = 2;
        private const int FarSpacing = 4;

        public static BitmapRef GenerateDotTexture(double[] rgba, bool halo = false, byte outlineHsvThreshold = 110)
        {
            const int radius = TextureSize / 2;

            var r = (byte)(rgba[0] * 255);
            var g = (byte)(rgba[1] * 255);
            var b = (byte)(rgba[2] * 255);

            // Alpha is always 255, whatever rgba[3] holds.
            var rgbaColor = ColorUtil.ToRgba(255, r, g, b);

            var outline = !ColorUtils.ColorAboveHSVThreshold(rgba, outlineHsvThreshold);
            var bmp = halo
                ? GenerateOutlinedCircleBitmap(radius, rgbaColor, outline)
                : GenerateCircleBitmap(radius, rgbaColor, outline);

            return bmp.ToBitmap(ScreenManager.Platform);
        }

        private static BitmapInternal GenerateOutlinedCircleBitmap(double radius, int colorArgb, bool outline)
        {
            var bitmap = BitmapInternal.Create(TextureSize, TextureSize);

            // The order matters because each fill overwrites the previous one. With radius 12, an
            // outer disc is drawn first, then a radius-8 disc is filled with 0, then a radius-4
            // disc in the color. That leaves a 4-pixel ring, a 4-pixel gap and a center dot.
            FillBitmap(bitmap, radius, outline ? -1 : colorArgb);
            FillBitmap(bitmap, radius - FarSpacing, 0);
            FillBitmap(bitmap, radius - NearSpacing * 2 - FarSpacing, colorArgb);

            return bitmap;
        }

        private static BitmapInternal GenerateCircleBitmap(double radius, int colorArgb, bool outline)
        {
            var bitmap = BitmapInternal.Create(TextureSize, TextureSize);

            if (outline)
            {
                FillBitmap(bitmap, radius, -1);
                // The radius-10 colored disc covers all but a 2-pixel edge of the radius-12
                // outline disc.
                FillBitmap(bitmap, radius - NearSpacing, colorArgb);
            }
            else
            {
                FillBitmap(bitmap, radius, colorArgb);
            }

            return bitmap;
        }

        private static void FillBitmap(BitmapInternal bmp, double radius, int colorArgb)
        {
            // Each pixel is tested against a circle centered at (radius, radius) and then shifted
            // by the offset so every disc is centered in the texture. For example, radius 8 gives
            // offset 4. The strict "< 1" test leaves pixels exactly on the rim unfilled.
            var offset = (int)(TextureSize / 2f - radius);

            for (var x = 0; x < TextureSize; x++)
            {
                for (var y = 0; y < TextureSize; y++)
                {
                    if ((System.Math.Pow(x - radius, 2) + System.Math.Pow(y - radius, 2)) / System.Math.Pow(radius, 2) < 1)
                    {
                        bmp.SetPixel(x + offset, y + offset, colorArgb);
                    }
                }
            }
        }
    }
}
