/*
 * Shortcuts on the client API for the player's entity position and camera position, for the mod's
 * two systems and its config, and for queuing work onto the main thread.
 */
using BlockOverlay.Models.Config;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace BlockOverlay.Extensions;

internal static class CoreAPIExtensions
{
    public static FastVec3d GetPlayerPosition(this ICoreClientAPI api)
    {
        return api.World.Player.Entity.Pos.XYZ.ToFastVec3d();
    }

    public static FastVec3i GetPlayerPositioni(this ICoreClientAPI api)
    {
        // Each coordinate is cast to int, which truncates toward zero: 5.9 gives 5 and -2.7 gives
        // -2.
        var playerXYZ = api.World.Player.Entity.Pos.XYZ;
        return new((int)playerXYZ.X, (int)playerXYZ.Y, (int)playerXYZ.Z);
    }

    public static FastVec3d GetCameraPosition(this ICoreClientAPI api)
    {
        return api.World.Player.Entity.CameraPos.ToFastVec3d();
    }

    public static BlockOverlaySystem GetBlockOverlaySystem(this ICoreClientAPI api)
    {
        return api.ModLoader.GetModSystem<BlockOverlaySystem>();
    }

    public static BlockOverlayCacheSystem GetBlockOverlayCache(this ICoreClientAPI api)
    {
        return api.ModLoader.GetModSystem<BlockOverlayCacheSystem>();
    }

    public static ModConfig GetBlockOverlayConfig(this ICoreClientAPI api)
    {
        // Reads Config from BlockOverlaySystem on each call, so callers see whatever instance the
        // system holds at that moment.
        return api.GetBlockOverlaySystem().Config;
    }

    public static void RunOnMainThread(this ICoreClientAPI api, Action action, string code = "action")
    {
        // The code string labels the queued task and defaults to "action".
        api.Event.EnqueueMainThreadTask(action, code);
    }
}
