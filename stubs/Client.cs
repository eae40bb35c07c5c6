// Stand-in for the game's client API (the client's interfaces, input, meshes and textures), written to build and
// run the mod here. Render calls draw nothing: the host records what each frame was asked to draw.
using System;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Client;

public interface ICoreClientAPI
{
    IClientWorldAccessor World { get; }
    IRenderAPI Render { get; }
    IClientEventAPI Event { get; }
    IInputAPI Input { get; }
    IGuiAPI Gui { get; }
    ILogger Logger { get; }
    IModLoader ModLoader { get; }
    ITextureAtlasAPI EntityTextureAtlas { get; }
    T LoadModConfig<T>(string filename);
    void StoreModConfig<T>(T config, string filename);
}

public interface IClientWorldAccessor : IWorldAccessor
{
    IClientPlayer Player { get; }
    long[] LoadedChunkIndices { get; }
}

public interface IClientPlayer : IPlayer
{
}

public interface ITextureAtlasAPI
{
    int GetRandomColor(int textureSubId);
}

public interface IClientEventAPI
{
    event Action LevelFinalize;
    event Action LeaveWorld;
    void EnqueueMainThreadTask(Action action, string code);
    long RegisterGameTickListener(Action<float> onGameTick, int millisecondInterval, int initialDelayOffsetMs = 0);
    void UnregisterGameTickListener(long listenerId);
    void RegisterRenderer(IRenderer renderer, EnumRenderStage renderStage, string profilingName = null);
    void UnregisterRenderer(IRenderer renderer, EnumRenderStage renderStage);
}

public interface IInputAPI
{
    Dictionary<string, HotKey> HotKeys { get; }
    void RegisterHotKey(string hotkeyCode, string name, GlKeys key, HotkeyType type, bool altPressed = false, bool ctrlPressed = false, bool shiftPressed = false);
    void SetHotKeyHandler(string hotkeyCode, ActionConsumable<KeyCombination> handler);
    HotKey GetHotKeyByCode(string hotkeyCode);
}

public interface IGuiAPI
{
    List<GuiDialog> OpenedGuis { get; }
    TextTextureUtil TextTexture { get; }
    GuiComposer CreateCompo(string dialogName, ElementBounds bounds);
}

public interface IRenderAPI
{
    int FrameWidth { get; }
    int FrameHeight { get; }
    double[] PerspectiveProjectionMat { get; }
    double[] PerspectiveViewMat { get; }
    float[] CurrentProjectionMatrix { get; }
    float[] CameraMatrixOriginf { get; }
    MeshRef UploadMesh(MeshData data);
    void RenderMesh(MeshRef meshRef);
    IShaderProgram GetEngineShader(EnumShaderProgram program);
    bool GetOrLoadTexture(AssetLocation name, BitmapRef bmp, ref LoadedTexture intoTexture);
    bool RemoveTexture(AssetLocation name);
    void Render2DTexture(int textureid, float posX, float posY, float width, float height, float z = 50, Vec4f color = null);
    void Render2DTexture(MeshRef quadModel, int textureid, float posX, float posY, float width, float height, float z = 50);
    void RenderLine(BlockPos origin, float posX1, float posY1, float posZ1, float posX2, float posY2, float posZ2, int color);
}

public interface IShaderProgram
{
    void Use();
    void Stop();
    void Uniform(string uniformName, Vec3f value);
    void Uniform(string uniformName, Vec4f value);
    void UniformMatrix(string uniformName, float[] matrix);
}

public interface IRenderer : IDisposable
{
    double RenderOrder { get; }
    int RenderRange { get; }
    void OnRenderFrame(float deltaTime, EnumRenderStage stage);
}

/// <summary>
/// Renderers run stage by stage in this order.
/// </summary>
public enum EnumRenderStage
{
    AfterFinalComposition,
    Ortho
}

public enum EnumShaderProgram
{
    Wireframe
}

public enum EnumDrawMode
{
    Triangles,
    Lines
}

public enum GlKeys
{
    BracketRight
}

public enum HotkeyType
{
    DevTool
}

public class KeyCombination
{
    public int KeyCode;
    public bool Ctrl;
    public bool Alt;
    public bool Shift;
}

public class HotKey
{
    public string Code;
    public string Name;
    public KeyCombination CurrentMapping;
    public ActionConsumable<KeyCombination> Handler;
}

public class MeshData
{
    public EnumDrawMode Mode;
    public int VerticesCount;
    public int IndicesCount;

    /// <summary>
    /// The capacities and the normal, UV, colour and flag choices are ignored in this stub, unlike
    /// the game's MeshData, which sizes its arrays from them.
    /// </summary>
    public MeshData(int capacityVertices, int capacityIndices, bool withNormals = false, bool withUv = true, bool withRgba = true, bool withFlags = true)
    {
    }

    public void SetMode(EnumDrawMode mode) => Mode = mode;

    /// <summary>
    /// This stub only counts vertices: the position and colour are dropped, whereas the game's
    /// MeshData stores them.
    /// </summary>
    public void AddVertexSkipTex(float x, float y, float z, int color = ColorUtil.WhiteArgb) => VerticesCount++;

    /// <summary>
    /// Only the count grows; the index value is not kept, unlike the game.
    /// </summary>
    public void AddIndex(int index) => IndicesCount++;
}

public static class QuadMeshUtil
{
    public static MeshData GetQuad()
    {
        var quad = new MeshData(4, 6);
        for (var i = 0; i < 4; i++)
        {
            quad.AddVertexSkipTex(i & 1, i >> 1, 0);
        }

        foreach (var index in new[] { 0, 1, 3, 0, 3, 2 })
        {
            quad.AddIndex(index);
        }

        return quad;
    }
}

public class MeshRef : IDisposable
{
    public int Id;
    public MeshData Data;
    public bool Disposed;

    public void Dispose() => Disposed = true;
}

public class LoadedTexture : IDisposable
{
    public int TextureId;
    public int Width;
    public int Height;
    public bool Disposed;

    /// <summary>
    /// What the texture was made from (a name, or a text), for the frame record.
    /// </summary>
    public string Source;

    public BitmapRef Bitmap;

    /// <summary>
    /// The client API is ignored here.
    /// </summary>
    public LoadedTexture(ICoreClientAPI capi)
    {
    }

    public void Dispose() => Disposed = true;
}

/// <summary>
/// A text texture is sized 8 by 16 pixels a character; no text is drawn.
/// </summary>
public class TextTextureUtil
{
    private readonly Func<LoadedTexture, LoadedTexture> _register;

    public TextTextureUtil(Func<LoadedTexture, LoadedTexture> register)
    {
        _register = register;
    }

    public LoadedTexture GenTextTexture(string text, CairoFont font) =>
        _register(new LoadedTexture(null) { Source = text, Width = 8 * text.Length, Height = 16 });
}
