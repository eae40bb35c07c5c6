using BlockOverlay.Extensions;
using BlockOverlay.Models;
using Vintagestory.API.Client;
using Vintagestory.API.MathTools;

namespace BlockOverlay.Renderers;

/// <summary>
/// Draws a dot in the creature's colour where it is on the screen, following its live position, and with
/// ShouldShowEntityLines a line from the middle of the screen to the dot.
/// </summary>
internal class EntityDotRenderer : IRenderer
{
    private readonly ICoreClientAPI _capi;
    private readonly BlockOverlayCacheSystem _cache;
    private readonly PositionGroup _entityGroup;
    private readonly LoadedTexture _dotTexture;

    public double RenderOrder => 0.6;
    public int RenderRange => 9999;

    public EntityDotRenderer(ICoreClientAPI capi, PositionGroup entityGroup)
    {
        _capi = capi;
        _cache = capi.GetBlockOverlayCache();
        _entityGroup = entityGroup;
        // Keyed by the entity, so that disposing one creature's dot leaves the others' textures alone.
        _dotTexture = _cache.GenerateDotTexture(entityGroup.Entity.EntityId.ToString(), entityGroup.ColorRGBA);
    }

    public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
    {
        var config = _capi.GetBlockOverlayConfig();
        if (ScreenPos.FromWorld(_capi, _entityGroup.Center, config.DotScale) is not { } screenPos)
        {
            return;
        }

        var rapi = _capi.Render;
        if (config.ShouldShowEntityLines)
        {
            var rgba = _entityGroup.ColorRGBA;
            var color = ColorUtil.ToRgba(255, (int)(rgba[0] * 255), (int)(rgba[1] * 255), (int)(rgba[2] * 255));
            rapi.RenderLine(new BlockPos(0, 0, 0, 0), rapi.FrameWidth / 2f, rapi.FrameHeight / 2f, 0, screenPos.X, screenPos.Y, 0, color);
        }

        var size = _dotTexture.Width * screenPos.Scale;
        rapi.Render2DTexture(_cache.QuadMeshRef, _dotTexture.TextureId, screenPos.X - size / 2, screenPos.Y - size / 2, size, size);
    }

    public void Dispose()
    {
        _cache.DisposeDotTexture(_dotTexture);
    }
}
