using System.Numerics;
using Vintagestory.API.Client;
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

    /// <summary>
    /// Projects a world position to the screen, with the origin at the top left; Distance is the depth in front of
    /// the camera. Null when the position is behind the camera.
    /// </summary>
    public static ScreenPos? FromWorld(ICoreClientAPI capi, FastVec3d pos, float scale)
    {
        var rapi = capi.Render;
        var screen = MatrixToolsd.Project(pos.ToVec3d(), rapi.PerspectiveProjectionMat, rapi.PerspectiveViewMat, rapi.FrameWidth, rapi.FrameHeight);
        if (screen.Z <= 0)
        {
            return null;
        }

        return new ScreenPos
        {
            X = (float)screen.X,
            Y = rapi.FrameHeight - (float)screen.Y,
            Scale = scale,
            Distance = screen.Z
        };
    }
}
