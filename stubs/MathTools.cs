// Stand-in for the game's client API (vector and colour maths), written to build and run the mod here.
using System;
using System.Globalization;
using System.Linq;

namespace Vintagestory.API.MathTools;

public class Vec2i
{
    public int X;
    public int Y;

    public Vec2i()
    {
    }

    public Vec2i(int x, int y)
    {
        X = x;
        Y = y;
    }
}

public class Vec3i
{
    public int X;
    public int Y;
    public int Z;

    public Vec3i(int x, int y, int z)
    {
        X = x;
        Y = y;
        Z = z;
    }

    /// <summary>
    /// The 6 neighbours that share a face and the 12 that share an edge.
    /// </summary>
    public static readonly Vec3i[] DirectAndIndirectNeighbours =
        (from x in new[] { -1, 0, 1 }
         from y in new[] { -1, 0, 1 }
         from z in new[] { -1, 0, 1 }
         let n = Math.Abs(x) + Math.Abs(y) + Math.Abs(z)
         where n is 1 or 2
         select new Vec3i(x, y, z)).ToArray();
}

public class Vec3d
{
    public double X;
    public double Y;
    public double Z;

    public Vec3d(double x, double y, double z)
    {
        X = x;
        Y = y;
        Z = z;
    }
}

public class Vec3f
{
    public float X;
    public float Y;
    public float Z;

    public Vec3f(float x, float y, float z)
    {
        X = x;
        Y = y;
        Z = z;
    }
}

public class Vec4f
{
    public float X;
    public float Y;
    public float Z;
    public float W;

    public Vec4f(float x, float y, float z, float w)
    {
        X = x;
        Y = y;
        Z = z;
        W = w;
    }
}

public struct FastVec3i : IEquatable<FastVec3i>
{
    public int X;
    public int Y;
    public int Z;

    public FastVec3i(int x, int y, int z)
    {
        X = x;
        Y = y;
        Z = z;
    }

    public FastVec3i AddCopy(FastVec3i other) => new(X + other.X, Y + other.Y, Z + other.Z);

    public FastVec3i Mul(int factor) => new(X * factor, Y * factor, Z * factor);

    public long DistanceSq(int x, int y, int z)
    {
        long dx = X - x, dy = Y - y, dz = Z - z;
        return dx * dx + dy * dy + dz * dz;
    }

    public bool Equals(FastVec3i other) => X == other.X && Y == other.Y && Z == other.Z;

    public override bool Equals(object obj) => obj is FastVec3i other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(X, Y, Z);
}

public struct FastVec3d
{
    public double X;
    public double Y;
    public double Z;

    public FastVec3d(double x, double y, double z)
    {
        X = x;
        Y = y;
        Z = z;
    }

    public double DistanceSq(double x, double y, double z) => (X - x) * (X - x) + (Y - y) * (Y - y) + (Z - z) * (Z - z);

    public Vec3d ToVec3d() => new(X, Y, Z);
}

public class BlockPos
{
    public int X;
    public int Y;
    public int Z;

    public BlockPos(int x, int y, int z, int dimension)
    {
        X = x;
        Y = y;
        Z = z;
    }
}

public static class MatrixToolsd
{
    /// <summary>
    /// Projects a world position through a view and a projection matrix (column-major) to pixels with the origin
    /// at the bottom left. Z is the depth in front of the camera, at or below zero behind it.
    /// </summary>
    public static Vec3d Project(Vec3d pos, double[] projection, double[] view, int width, int height)
    {
        var clip = Multiply(projection, Multiply(view, [pos.X, pos.Y, pos.Z, 1]));
        return new Vec3d((clip[0] / clip[3] + 1) / 2 * width, (clip[1] / clip[3] + 1) / 2 * height, clip[3]);
    }

    private static double[] Multiply(double[] matrix, double[] vec)
    {
        var result = new double[4];
        for (var row = 0; row < 4; row++)
        {
            for (var col = 0; col < 4; col++)
            {
                result[row] += matrix[col * 4 + row] * vec[col];
            }
        }

        return result;
    }
}

/// <summary>
/// Colours as ints hold alpha, red, green and blue from the high byte down; as doubles they are RGBA in [0, 1].
/// HSV ints are all in [0, 255].
/// </summary>
public static class ColorUtil
{
    public const int WhiteArgb = -1;
    public static readonly double[] WhiteArgbDouble = [1, 1, 1, 1];

    public static int ToRgba(int a, int r, int g, int b) => (a << 24) | (r << 16) | (g << 8) | b;

    public static double[] ToRGBADoubles(int color) =>
        [(color >> 16 & 0xff) / 255.0, (color >> 8 & 0xff) / 255.0, (color & 0xff) / 255.0, (color >> 24 & 0xff) / 255.0];

    /// <summary>
    /// "#rrggbb" or "#rrggbbaa"; without an alpha byte the alpha is 1.
    /// </summary>
    public static double[] Hex2Doubles(string hex)
    {
        var digits = hex.TrimStart('#');
        double[] rgba = [0, 0, 0, 1];
        for (var i = 0; i < digits.Length / 2; i++)
        {
            rgba[i] = int.Parse(digits.Substring(i * 2, 2), NumberStyles.HexNumber) / 255.0;
        }

        return rgba;
    }

    /// <summary>
    /// Mixes each channel, alpha included: 0 keeps the first colour, 1 gives the second.
    /// </summary>
    public static int ColorOverlay(int rgba1, int rgba2, float c2weight)
    {
        var result = 0;
        for (var shift = 0; shift < 32; shift += 8)
        {
            var mixed = (int)((rgba1 >> shift & 0xff) * (1 - c2weight) + (rgba2 >> shift & 0xff) * c2weight);
            result |= mixed << shift;
        }

        return result;
    }

    public static int[] RgbToHsvInts(int r, int g, int b)
    {
        int max = Math.Max(r, Math.Max(g, b)), delta = max - Math.Min(r, Math.Min(g, b));
        double hue = 0;
        if (delta > 0)
        {
            hue = max == r ? (g - b) / (double)delta : max == g ? (b - r) / (double)delta + 2 : (r - g) / (double)delta + 4;
        }

        hue = (hue + 6) % 6;
        return [(int)Math.Round(hue / 6 * 255), max == 0 ? 0 : delta * 255 / max, max];
    }

    public static int[] Hsv2RgbInts(int h, int s, int v)
    {
        double hue = h / 255.0 * 6, chroma = v * s / 255.0;
        double x = chroma * (1 - Math.Abs(hue % 2 - 1)), m = v - chroma;
        var (r, g, b) = ((int)hue % 6) switch
        {
            0 => (chroma, x, 0.0),
            1 => (x, chroma, 0.0),
            2 => (0.0, chroma, x),
            3 => (0.0, x, chroma),
            4 => (x, 0.0, chroma),
            _ => (chroma, 0.0, x)
        };
        return [(int)Math.Round(r + m), (int)Math.Round(g + m), (int)Math.Round(b + m)];
    }
}
