/*
 * Conversions between the game's vector types, BlockPos and double arrays. The file also packs
 * integer positions into a single ulong key. ToChunkIndex and FromChunkIndex undo each other for
 * coordinates that fit their bit fields.
 */
using System;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace BlockOverlay.Extensions;

internal static class VecExtensions
{
    /// <summary>
    /// Keeps the low 27 bits. X and Z each get a 27-bit field in the packed key.
    /// </summary>
    private const ulong _vec3IChunkMask = 0x7FFFFFF;

    public static Vec3i ToVec3i(this Vec3d vec3d)
    {
        return new Vec3i((int)vec3d.X, (int)vec3d.Y, (int)vec3d.Z);
    }

    public static FastVec3i ToFastVec3i(this Vec3i vec3i)
    {
        return new FastVec3i(vec3i.X, vec3i.Y, vec3i.Z);
    }

    public static FastVec3i ToFastVec3i(this FastVec3d vec3d)
    {
        return new FastVec3i((int)vec3d.X, (int)vec3d.Y, (int)vec3d.Z);
    }

    public static FastVec3i Div(this FastVec3i vec3i, int num)
    {
        // Integer division truncates toward zero: (-5, 7, 9) divided by 2 gives (-2, 3, 4).
        return new(vec3i.X / num, vec3i.Y / num, vec3i.Z / num);
    }

    public static FastVec3d ToFastVec3d(this FastVec3i vec3i)
    {
        return new(vec3i.X, vec3i.Y, vec3i.Z);
    }

    public static FastVec3d ToFastVec3d(this Vec3d vec3d)
    {
        return new(vec3d.X, vec3d.Y, vec3d.Z);
    }

    public static BlockPos AsBlockPos(this FastVec3i vec3i)
    {
        return new(vec3i.X, vec3i.Y, vec3i.Z, 0);
    }

    public static Vec3d ToVec3d(this Vec3i vec3i)
    {
        return new(vec3i.X, vec3i.Y, vec3i.Z);
    }

    public static Vec3d ToVec3d(this EntityPos pos)
    {
        return new(pos.X, pos.Y, pos.Z);
    }

    public static Vec3f ToVec3f(this Vec3i vec3i)
    {
        return new(vec3i.X, vec3i.Y, vec3i.Z);
    }

    public static Vec4f ToVec4f(this double[] doubles)
    {
        // Reads only the first four entries, so the array needs at least four.
        return new((float)doubles[0], (float)doubles[1], (float)doubles[2], (float)doubles[3]);
    }

    public static double[] ToDoubles(this Vec4f vec)
    {
        return [vec.X, vec.Y, vec.Z, vec.W];
    }

    public static double Magnitude(this Vec3i vec)
    {
        return Math.Sqrt(vec.X * vec.X + vec.Y * vec.Y + vec.Z * vec.Z);
    }

    public static FastVec3i FromChunkIndex(ulong index)
    {
        // Reverses ToChunkIndex: X comes from bits 0 to 26, Z from bits 27 to 53 and Y from bit 54
        // up.
        return new((int)(index & _vec3IChunkMask), (int)(index >> 54), (int)((index >> 27) & _vec3IChunkMask));
    }

    public static ulong ToChunkIndex(this FastVec3i vec)
    {
        // Packs X into bits 0 to 26, Z into bits 27 to 53 and Y from bit 54 up. For example, X=3,
        // Y=1, Z=2 gives 3 + 2·2^27 + 2^54. The round trip holds for non-negative X and Z below
        // 2^27 and Y below 2^10.
        return (ulong)vec.X | ((ulong)vec.Z << 27) | ((ulong)vec.Y << 54);
    }

    public static double SquareDistanceTo(this FastVec3d vec, FastVec3d pos)
    {
        // Returns the squared distance with no square root, which is enough for comparing
        // distances.
        return vec.DistanceSq(pos.X, pos.Y, pos.Z);
    }
}
