// Stand-in for the game's client API (the client itself and its host side), written to build and run the mod here.
// The host side is called only by example/ and tests/. Render calls draw nothing: each frame records what it was
// asked to draw, and the last frame's record can be read.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.Client.NoObf;

namespace Vintagestory.Client.NoObf
{
    /// <summary>
    /// One draw call of a frame: its kind (mesh, 2d or line), what was drawn, where, and in what colour (RGBA doubles).
    /// Meshes are placed relative to the camera, 2D draws in pixels from the top left.
    /// </summary>
    public record DrawCall(string Kind, string What, double X, double Y, double Z, double[] Color);

    public class ShaderProgram : IShaderProgram
    {
        public readonly Dictionary<string, object> Uniforms = [];

        public void Use()
        {
        }

        public void Stop()
        {
        }

        public void Uniform(string uniformName, Vec3f value) => Uniforms[uniformName] = value;

        public void Uniform(string uniformName, Vec4f value) => Uniforms[uniformName] = value;

        public void UniformMatrix(string uniformName, float[] matrix) => Uniforms[uniformName] = matrix;
    }

    /// <summary>
    /// A 1920 by 1080 frame; the camera sits at the player's camera position and looks along -Z.
    /// </summary>
    public class RenderApi : IRenderAPI
    {
        private readonly ClientApi _api;
        private readonly ShaderProgram _wireframe = new();
        private readonly Dictionary<int, LoadedTexture> _texturesById = [];
        private readonly Dictionary<AssetLocation, LoadedTexture> _texturesByName = [];
        private List<DrawCall> _frame = [];
        private int _nextId;

        public RenderApi(ClientApi api)
        {
            _api = api;
        }

        public IReadOnlyList<DrawCall> LastFrame { get; private set; } = [];
        /// <summary>
        /// The size is fixed here; in the game, FrameWidth and FrameHeight follow the current size
        /// of the window.
        /// </summary>
        public int FrameWidth => 1920;
        public int FrameHeight => 1080;

        /// <summary>
        /// Only the camera translation is applied here, with no rotation; the game's view matrix
        /// also turns with where the player looks.
        /// </summary>
        public double[] PerspectiveViewMat
        {
            get
            {
                var camera = _api.WorldMain.Player.Entity.CameraPos;
                return [1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, -camera.X, -camera.Y, -camera.Z, 1];
            }
        }

        /// <summary>
        /// 90 degrees from top to bottom, from 0.1 to 1000 blocks away.
        /// </summary>
        public double[] PerspectiveProjectionMat
        {
            get
            {
                const double near = 0.1, far = 1000;
                return [(double)FrameHeight / FrameWidth, 0, 0, 0, 0, 1, 0, 0, 0, 0, (far + near) / (near - far), -1, 0, 0, 2 * far * near / (near - far), 0];
            }
        }

        public float[] CurrentProjectionMatrix => Array.ConvertAll(PerspectiveProjectionMat, v => (float)v);
        public float[] CameraMatrixOriginf => [1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1];

        public MeshRef UploadMesh(MeshData data) => new() { Id = ++_nextId, Data = data };

        /// <summary>
        /// Recorded with the engine shader's origin and colorIn uniforms.
        /// </summary>
        public void RenderMesh(MeshRef meshRef)
        {
            var origin = _wireframe.Uniforms.GetValueOrDefault("origin") as Vec3f ?? new Vec3f(0, 0, 0);
            var color = _wireframe.Uniforms.GetValueOrDefault("colorIn") as Vec4f ?? new Vec4f(1, 1, 1, 1);
            var what = $"mesh {meshRef.Id}: {meshRef.Data.Mode}, {meshRef.Data.VerticesCount} vertices, {meshRef.Data.IndicesCount} indices";
            _frame.Add(new DrawCall("mesh", what, origin.X, origin.Y, origin.Z, [color.X, color.Y, color.Z, color.W]));
        }

        /// <summary>
        /// Every program value gets the same shader object here, so uniforms set for one engine
        /// shader are seen by all; the game keeps a separate shader for each program.
        /// </summary>
        public IShaderProgram GetEngineShader(EnumShaderProgram program) => _wireframe;

        public bool GetOrLoadTexture(AssetLocation name, BitmapRef bmp, ref LoadedTexture intoTexture)
        {
            if (_texturesByName.TryGetValue(name, out var loaded))
            {
                intoTexture = loaded;
                return true;
            }

            intoTexture.Width = bmp.Width;
            intoTexture.Height = bmp.Height;
            intoTexture.Source = name;
            intoTexture.Bitmap = bmp;
            _texturesByName[name] = Register(intoTexture);
            return true;
        }

        public LoadedTexture Register(LoadedTexture texture)
        {
            texture.TextureId = ++_nextId;
            _texturesById[texture.TextureId] = texture;
            return texture;
        }

        public bool RemoveTexture(AssetLocation name) => _texturesByName.Remove(name);

        /// <summary>
        /// Without a colour, a bitmap texture is recorded in the colour of its middle pixel.
        /// </summary>
        public void Render2DTexture(int textureid, float posX, float posY, float width, float height, float z = 50, Vec4f color = null)
        {
            var texture = _texturesById.GetValueOrDefault(textureid);
            var bmp = texture?.Bitmap;
            double[] rgba = color != null ? [color.X, color.Y, color.Z, color.W]
                : bmp != null ? ColorUtil.ToRGBADoubles(bmp.GetPixel(bmp.Width / 2, bmp.Height / 2)) : ColorUtil.WhiteArgbDouble;
            _frame.Add(new DrawCall("2d", $"{texture?.Source ?? "texture " + textureid} ({width:0} x {height:0})", posX, posY, z, rgba));
        }

        public void Render2DTexture(MeshRef quadModel, int textureid, float posX, float posY, float width, float height, float z = 50) =>
            Render2DTexture(textureid, posX, posY, width, height, z);

        public void RenderLine(BlockPos origin, float posX1, float posY1, float posZ1, float posX2, float posY2, float posZ2, int color) =>
            _frame.Add(new DrawCall("line", $"line to ({posX2:0}, {posY2:0}, {posZ2:0})", posX1, posY1, posZ1, ColorUtil.ToRGBADoubles(color)));

        public void EndFrame()
        {
            LastFrame = _frame;
            _frame = [];
        }
    }

    public class ClientApi : ICoreClientAPI, IClientEventAPI, IInputAPI, IGuiAPI, IModLoader, ILogger, ITextureAtlasAPI
    {
        private readonly ConcurrentQueue<Action> _mainThreadTasks = new();
        private readonly Dictionary<long, TickListener> _tickListeners = [];
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private long _nextListenerId;
        private long _lastFrame;

        public ClientApi()
        {
            RenderMain = new RenderApi(this);
            TextTexture = new TextTextureUtil(RenderMain.Register);
        }

        public readonly ClientMain WorldMain = new();
        public readonly RenderApi RenderMain;
        public readonly List<ModSystem> ModSystems = [];
        public readonly List<(IRenderer Renderer, EnumRenderStage Stage)> Renderers = [];
        public readonly List<int> EntityTextureColors = [];

        public IClientWorldAccessor World => WorldMain;
        public IRenderAPI Render => RenderMain;
        public IClientEventAPI Event => this;
        public IInputAPI Input => this;
        public IGuiAPI Gui => this;
        public ILogger Logger => this;
        public IModLoader ModLoader => this;
        public ITextureAtlasAPI EntityTextureAtlas => this;
        public List<GuiDialog> OpenedGuis { get; } = [];
        public TextTextureUtil TextTexture { get; }
        public Dictionary<string, HotKey> HotKeys { get; } = [];

        public event Action LevelFinalize;
        public event Action LeaveWorld;

        /// <summary>
        /// Null when the file is not in GamePaths.ModConfig.
        /// </summary>
        public T LoadModConfig<T>(string filename)
        {
            var path = Path.Combine(GamePaths.ModConfig, filename);
            return File.Exists(path) ? JsonUtil.FromString<T>(File.ReadAllText(path)) : default;
        }

        public void StoreModConfig<T>(T config, string filename)
        {
            Directory.CreateDirectory(GamePaths.ModConfig);
            File.WriteAllText(Path.Combine(GamePaths.ModConfig, filename), JsonUtil.ToString(config));
        }

        public T GetModSystem<T>() where T : ModSystem => ModSystems.OfType<T>().FirstOrDefault();

        public void Error(Exception e) => Console.Error.WriteLine(e);

        /// <summary>
        /// The game picks a random pixel colour of the texture; this stub always gives the one
        /// colour stored for the sub-id and throws for a sub-id that was never added.
        /// </summary>
        public int GetRandomColor(int textureSubId) => EntityTextureColors[textureSubId];

        /// <summary>
        /// The bounds are ignored here; in the game, the composer is built around them as the
        /// dialog's bounds.
        /// </summary>
        public GuiComposer CreateCompo(string dialogName, ElementBounds bounds) => new(dialogName);

        public void EnqueueMainThreadTask(Action action, string code) => _mainThreadTasks.Enqueue(action);

        public long RegisterGameTickListener(Action<float> onGameTick, int millisecondInterval, int initialDelayOffsetMs = 0)
        {
            _tickListeners[++_nextListenerId] = new TickListener
            {
                Handler = onGameTick, Interval = millisecondInterval, Last = _clock.ElapsedMilliseconds + initialDelayOffsetMs
            };
            return _nextListenerId;
        }

        public void UnregisterGameTickListener(long listenerId) => _tickListeners.Remove(listenerId);

        public void RegisterRenderer(IRenderer renderer, EnumRenderStage renderStage, string profilingName = null) => Renderers.Add((renderer, renderStage));

        public void UnregisterRenderer(IRenderer renderer, EnumRenderStage renderStage) => Renderers.Remove((renderer, renderStage));

        public void RegisterHotKey(string hotkeyCode, string name, GlKeys key, HotkeyType type, bool altPressed = false, bool ctrlPressed = false, bool shiftPressed = false) =>
            HotKeys[hotkeyCode] = new HotKey
            {
                Code = hotkeyCode, Name = name,
                CurrentMapping = new KeyCombination { KeyCode = (int)key, Alt = altPressed, Ctrl = ctrlPressed, Shift = shiftPressed }
            };

        public void SetHotKeyHandler(string hotkeyCode, ActionConsumable<KeyCombination> handler) => HotKeys[hotkeyCode].Handler = handler;

        public HotKey GetHotKeyByCode(string hotkeyCode) => HotKeys.GetValueOrDefault(hotkeyCode);

        /// <summary>
        /// One frame: the queued main-thread tasks, the tick listeners that are due, then the renderers by stage and order.
        /// </summary>
        public void RunFrame()
        {
            var now = _clock.ElapsedMilliseconds;
            while (_mainThreadTasks.TryDequeue(out var task))
            {
                task();
            }

            foreach (var (id, listener) in _tickListeners.ToList())
            {
                if (_tickListeners.ContainsKey(id) && now - listener.Last >= listener.Interval)
                {
                    var dt = (now - listener.Last) / 1000f;
                    listener.Last = now;
                    listener.Handler(dt);
                }
            }

            foreach (var (renderer, stage) in Renderers.OrderBy(r => r.Stage).ThenBy(r => r.Renderer.RenderOrder).ToList())
            {
                renderer.OnRenderFrame((now - _lastFrame) / 1000f, stage);
            }

            _lastFrame = now;
            RenderMain.EndFrame();
        }

        public void FireLevelFinalize() => LevelFinalize?.Invoke();

        public void FireLeaveWorld() => LeaveWorld?.Invoke();

        private class TickListener
        {
            public Action<float> Handler;
            public int Interval;
            public long Last;
        }
    }
}

namespace Vintagestory.Client
{
    /// <summary>
    /// The host side: loads a mod folder as the game does, fills the world, moves the player, presses keys, runs the
    /// game loop, drives the open dialogs, reads the last frame and leaves the world.
    /// </summary>
    public class ClientHost
    {
        public const int DefaultColor = unchecked((int)0xFF808080);
        public readonly ClientApi Api = new();
        private readonly Dictionary<string, Block> _blockTypes = [];
        private long _nextEntityId;

        /// <summary>
        /// Reads modinfo.json and the lang files under assets/, creates each ModSystem of the folder's assemblies that
        /// reference the game's API and should load on the client, starts them, then finalizes the level.
        /// </summary>
        public ClientHost(string modFolder, int viewDistance = 128)
        {
            var player = new ClientPlayer { DesiredViewDistance = viewDistance };
            player.Entity = (EntityPlayer)Spawn(new EntityPlayer { Player = player }, "game:player", 0, 0, 0, DefaultColor);
            Api.WorldMain.Player = player;

            var modInfo = JObject.Parse(File.ReadAllText(Path.Combine(modFolder, "modinfo.json")));
            if ((string)modInfo["type"] != "code")
            {
                throw new InvalidDataException("modinfo.json: only code mods are loaded here");
            }

            foreach (var domainFolder in Directory.GetDirectories(Path.Combine(modFolder, "assets")))
            {
                var langFile = Path.Combine(domainFolder, "lang", "en.json");
                if (File.Exists(langFile))
                {
                    Lang.Load(Path.GetFileName(domainFolder), File.ReadAllText(langFile));
                }
            }

            var apiName = typeof(ModSystem).Assembly.GetName().Name;
            foreach (var dll in Directory.GetFiles(modFolder, "*.dll"))
            {
                var assembly = Assembly.LoadFrom(dll);
                if (assembly.GetReferencedAssemblies().All(a => a.Name != apiName))
                {
                    continue;
                }

                foreach (var type in assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(ModSystem)) && !t.IsAbstract))
                {
                    var system = (ModSystem)Activator.CreateInstance(type);
                    if (system.ShouldLoad(EnumAppSide.Client))
                    {
                        Api.ModSystems.Add(system);
                    }
                }
            }

            foreach (var system in Api.ModSystems)
            {
                system.StartClientSide(Api);
            }

            Api.FireLevelFinalize();
        }

        public IReadOnlyList<DrawCall> LastFrame => Api.RenderMain.LastFrame;

        /// <summary>
        /// The elements of the open dialogs, in the order the dialogs opened.
        /// </summary>
        public List<GuiElement> Elements => Api.OpenedGuis.SelectMany(d => d.SingleComposer?.Elements ?? []).ToList();

        /// <summary>
        /// Registers the block type on first use of its code and attributes (JSON); color is its texture colour.
        /// </summary>
        public Block PlaceBlock(string code, int x, int y, int z, string attributes = null, int color = DefaultColor)
        {
            var world = Api.WorldMain;
            var location = new AssetLocation(code);
            if (!_blockTypes.TryGetValue(location + attributes, out var block))
            {
                block = new Block
                {
                    Id = world.Blocks.Count, Code = location, TextureColor = color,
                    Attributes = attributes == null ? null : new JsonObject(JToken.Parse(attributes))
                };
                world.Blocks.Add(block);
                _blockTypes[location + attributes] = block;
            }

            const int size = ClientWorldMap.ChunkSize;
            var map = world.WorldMap;
            map.Chunks.GetOrAdd(map.ChunkIndex3D(x / size, y / size, z / size), _ => new ClientChunk()).Blocks[new FastVec3i(x, y, z)] = block;
            return block;
        }

        /// <summary>
        /// Registers the entity type on first use of its code; color is its texture colour.
        /// </summary>
        public Entity SpawnEntity(string code, double x, double y, double z, int color = DefaultColor) => Spawn(new Entity(), code, x, y, z, color);

        public void MovePlayer(double x, double y, double z)
        {
            var pos = Api.WorldMain.Player.Entity.Pos;
            (pos.X, pos.Y, pos.Z) = (x, y, z);
        }

        /// <summary>
        /// "]" or "ctrl+]": calls the handler of the hotkey mapped to exactly that combination.
        /// </summary>
        public bool PressKey(string combination)
        {
            var parts = combination.ToLowerInvariant().Split('+');
            var key = parts[^1] == "]" ? GlKeys.BracketRight : Enum.Parse<GlKeys>(parts[^1], true);
            var pressed = new KeyCombination
            {
                KeyCode = (int)key, Ctrl = parts.Contains("ctrl"), Alt = parts.Contains("alt"), Shift = parts.Contains("shift")
            };
            var hotKey = Api.HotKeys.Values.FirstOrDefault(h => h.CurrentMapping.KeyCode == pressed.KeyCode && h.CurrentMapping.Ctrl == pressed.Ctrl
                                                                && h.CurrentMapping.Alt == pressed.Alt && h.CurrentMapping.Shift == pressed.Shift);
            return hotKey?.Handler?.Invoke(pressed) ?? false;
        }

        /// <summary>
        /// Runs frames about 10 ms apart until the time has passed; at least one frame.
        /// </summary>
        public void Run(int milliseconds)
        {
            var clock = Stopwatch.StartNew();
            while (true)
            {
                Api.RunFrame();
                if (clock.ElapsedMilliseconds >= milliseconds)
                {
                    return;
                }

                Thread.Sleep(10);
            }
        }

        public bool Type(string key, string text)
        {
            var input = Elements.OfType<GuiElementTextInput>().FirstOrDefault(e => e.Key == key && e.Enabled);
            input?.SetValue(text);
            return input != null;
        }

        public bool Click(string text)
        {
            var button = Elements.OfType<GuiElementTextButton>().FirstOrDefault(e => e.Text == text && e.Enabled);
            button?.OnClick();
            return button != null;
        }

        public bool Pick(string key, int index)
        {
            var dropDown = Elements.OfType<GuiElementDropDown>().FirstOrDefault(e => e.Key == key);
            if (dropDown == null || index < 0 || index >= dropDown.listMenu.Values.Length)
            {
                return false;
            }

            dropDown.SetSelectedIndex(index);
            dropDown.OnSelectionChanged(dropDown.listMenu.Values[index], true);
            return true;
        }

        public void LeaveWorld()
        {
            Api.FireLeaveWorld();
            foreach (var system in Api.ModSystems)
            {
                system.Dispose();
            }
        }

        private Entity Spawn(Entity entity, string code, double x, double y, double z, int color)
        {
            var world = Api.WorldMain;
            var location = new AssetLocation(code);
            var type = world.EntityTypes.FirstOrDefault(t => t.Code.Equals(location));
            if (type == null)
            {
                var texture = new CompositeTexture { Baked = new BakedCompositeTexture { TextureSubId = Api.EntityTextureColors.Count } };
                type = new EntityProperties { Code = location, Client = new EntityClientProperties { FirstTexture = texture } };
                Api.EntityTextureColors.Add(color);
                world.EntityTypes.Add(type);
            }

            entity.EntityId = ++_nextEntityId;
            entity.Properties = type;
            entity.Pos = new EntityPos { X = x, Y = y, Z = z };
            lock (world.Entities)
            {
                world.Entities.Add(entity);
            }

            return entity;
        }
    }
}
