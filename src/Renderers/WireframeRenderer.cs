using System;
using System.Collections.Generic;
using System.Linq;
using BlockOverlay.Extensions;
using BlockOverlay.Models;
using Vintagestory.API.Client;
using Vintagestory.API.MathTools;

namespace BlockOverlay.Renderers;

/// <summary>
/// Outlines each block group in its colour in the world stage, and shows its name in the ortho stage for the groups
/// within MaxLabelRadius of the player.
/// </summary>
internal class WireframeRenderer : IRenderer
{
    /// <summary>
    /// Corner i of a block sits at (i &amp; 1, i &gt;&gt; 1 &amp; 1, i &gt;&gt; 2 &amp; 1); each pair is one of its 12 edges.
    /// </summary>
    private static readonly int[] CubeEdges = [0, 1, 2, 3, 4, 5, 6, 7, 0, 2, 1, 3, 4, 6, 5, 7, 0, 4, 1, 5, 2, 6, 3, 7];

    private readonly ICoreClientAPI _capi;
    private readonly Dictionary<string, LoadedTexture> _labelTextures = new();
    private List<(PositionGroup Group, FastVec3i Origin, MeshRef Mesh)> _meshes = new();
    private bool _disposed;

    public double RenderOrder => 0.5;
    public int RenderRange => 9999;

    public WireframeRenderer(ICoreClientAPI capi)
    {
        _capi = capi;
    }

    /// <summary>
    /// Runs on the scan's worker thread: the meshes are built here, and uploaded on the main thread in place of the
    /// previous ones, unless the renderer has been disposed by then.
    /// </summary>
    public void UpdatePositionGroups(IEnumerable<PositionGroup> groups, Action onGroupDone)
    {
        var built = new List<(PositionGroup Group, FastVec3i Origin, MeshData Mesh)>();
        foreach (var group in groups)
        {
            var origin = group.Positions.First();
            built.Add((group, origin, BuildOutline(group.Positions, origin)));
            onGroupDone();
        }

        _capi.RunOnMainThread(() =>
        {
            if (_disposed)
            {
                return;
            }

            DisposeMeshes();
            _meshes = built.Select(b => (b.Group, b.Origin, _capi.Render.UploadMesh(b.Mesh))).ToList();
        }, "upload-wireframes");
    }

    /// <summary>
    /// The 12 edges of every block, relative to the origin so that the vertices stay small.
    /// </summary>
    private static MeshData BuildOutline(HashSet<FastVec3i> positions, FastVec3i origin)
    {
        var mesh = new MeshData(positions.Count * 8, positions.Count * CubeEdges.Length, false, false, true, false);
        mesh.SetMode(EnumDrawMode.Lines);
        foreach (var pos in positions)
        {
            var firstVertex = mesh.VerticesCount;
            for (var corner = 0; corner < 8; corner++)
            {
                mesh.AddVertexSkipTex(pos.X - origin.X + (corner & 1), pos.Y - origin.Y + (corner >> 1 & 1), pos.Z - origin.Z + (corner >> 2 & 1));
            }

            foreach (var index in CubeEdges)
            {
                mesh.AddIndex(firstVertex + index);
            }
        }

        return mesh;
    }

    public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
    {
        if (stage == EnumRenderStage.Ortho)
        {
            RenderLabels();
            return;
        }

        var rapi = _capi.Render;
        var camera = _capi.GetCameraPosition();
        var prog = rapi.GetEngineShader(EnumShaderProgram.Wireframe);
        prog.Use();
        prog.UniformMatrix("projectionMatrix", rapi.CurrentProjectionMatrix);
        prog.UniformMatrix("modelViewMatrix", rapi.CameraMatrixOriginf);
        foreach (var (group, origin, mesh) in _meshes)
        {
            prog.Uniform("origin", new Vec3f((float)(origin.X - camera.X), (float)(origin.Y - camera.Y), (float)(origin.Z - camera.Z)));
            prog.Uniform("colorIn", group.ColorRGBA.ToVec4f());
            rapi.RenderMesh(mesh);
        }

        prog.Stop();
    }

    private void RenderLabels()
    {
        var config = _capi.GetBlockOverlayConfig();
        var player = _capi.GetPlayerPosition();
        foreach (var (group, _, _) in _meshes)
        {
            // The center is a block's corner; its middle is half a block further on each axis.
            var labelPos = new FastVec3d(group.Center.X + 0.5, group.Center.Y + 0.5, group.Center.Z + 0.5);
            if (labelPos.SquareDistanceTo(player) > config.MaxLabelRadius * config.MaxLabelRadius
                || ScreenPos.FromWorld(_capi, labelPos, config.LabelScale) is not { } screenPos)
            {
                continue;
            }

            if (!_labelTextures.TryGetValue(group.Name, out var texture))
            {
                texture = _capi.Gui.TextTexture.GenTextTexture(group.Name, CairoFont.WhiteSmallText());
                _labelTextures.Add(group.Name, texture);
            }

            var width = texture.Width * screenPos.Scale;
            var height = texture.Height * screenPos.Scale;
            _capi.Render.Render2DTexture(texture.TextureId, screenPos.X - width / 2, screenPos.Y - height / 2, width, height);
        }
    }

    private void DisposeMeshes()
    {
        foreach (var (_, _, mesh) in _meshes)
        {
            mesh.Dispose();
        }
    }

    public void Dispose()
    {
        _disposed = true;
        DisposeMeshes();
        _meshes.Clear();
        foreach (var texture in _labelTextures.Values)
        {
            texture.Dispose();
        }

        _labelTextures.Clear();
    }
}
