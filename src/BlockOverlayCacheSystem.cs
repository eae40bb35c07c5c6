/*
 * Client-only system that uploads one shared quad mesh on start and caches dot textures under an
 * asset location built from a key and halo flag. GenerateDotTexture builds and registers a texture
 * only on a cache miss, DisposeDotTexture unregisters one by reference, and Dispose releases the
 * mesh and all cached textures. StartClientSide must run first, since it sets the API and
 * dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using BlockOverlay.Extensions;
using BlockOverlay.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace BlockOverlay;

internal class BlockOverlayCacheSystem : ModSystem
{
    private ICoreClientAPI _capi;
    public MeshRef QuadMeshRef { get; private set; }
    private Dictionary<AssetLocation, LoadedTexture> Textures { get; set; }

    public override bool ShouldLoad(EnumAppSide forSide) => forSide == EnumAppSide.Client;

    public override void StartClientSide(ICoreClientAPI api)
    {
        base.StartClientSide(api);
        _capi = api;
        QuadMeshRef = api.Render.UploadMesh(QuadMeshUtil.GetQuad());
        Textures = [];
    }

    public LoadedTexture GenerateDotTexture(string key, double[] rgba, bool halo = false)
    {
        // The colour is not part of the location, so a repeat call with the same key and halo
        // returns the first cached texture whatever rgba holds.
        var textureAssetLocation = new AssetLocation("blocksoverlay", $"textures/dot-{key}-{halo}.bmp");

        if (!Textures.TryGetValue(textureAssetLocation, out var loadedTexture))
        {
            // For some reason the value is in the [0.0, 1.0] range in the json but when passed from code then it's [0,255].
            var outlineLightnessThreshold =
                (byte)(_capi.GetBlockOverlayConfig().OutlineLightnessThreshold * byte.MaxValue);

            // A threshold of 0.5 becomes 127 here, as 127.5 truncates on the byte cast.
            BitmapRef sourceBmp = TextureUtils.GenerateDotTexture(rgba, halo, outlineLightnessThreshold);
            loadedTexture = new LoadedTexture(_capi);
            _capi.Render.GetOrLoadTexture(textureAssetLocation, sourceBmp, ref loadedTexture);
            Textures.Add(textureAssetLocation, loadedTexture);
        }

        return loadedTexture;
    }

    public void DisposeDotTexture(LoadedTexture texture)
    {
        // With no match, FirstOrDefault yields a default pair whose Key is null, so an uncached
        // texture is only disposed.
        AssetLocation? key = Textures.Where(pair => pair.Value == texture).FirstOrDefault().Key;

        if (key != null)
        {
            _capi.Render.RemoveTexture(key);
            Textures.Remove(key);
        }

        if (!texture.Disposed)
        {
            texture.Dispose();
        }
    }

    public override void Dispose()
    {
        QuadMeshRef?.Dispose();

        foreach (KeyValuePair<AssetLocation, LoadedTexture> pair in Textures)
        {
            _capi.Render.RemoveTexture(pair.Key);
            pair.Value.Dispose();
        }

        base.Dispose();
    }
}
