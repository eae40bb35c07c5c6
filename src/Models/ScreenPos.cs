using System.Numerics;
using Vintagestory.API.MathTools;

namespace BlockOverlay.Models;

/// <summary>
/// A screen X/Y plus the scale and distance kept with it.
/// </summary>
internal struct ScreenPos
{
    public float X;
    public float Y;
    public float Scale;
    public double Distance;
}
