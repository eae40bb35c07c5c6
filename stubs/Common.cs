// Stand-in for the game's client API (mod systems, blocks, entities, the language table, paths and JSON),
// written to build and run the mod here.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    public enum EnumAppSide
    {
        Server = 1,
        Client = 2
    }

    public delegate bool ActionConsumable();

    public delegate bool ActionConsumable<T>(T t);

    public abstract class ModSystem : IDisposable
    {
        public virtual bool ShouldLoad(EnumAppSide forSide) => true;

        public virtual void StartClientSide(ICoreClientAPI api)
        {
        }

        public virtual void Dispose()
        {
        }
    }

    public interface IModLoader
    {
        T GetModSystem<T>() where T : ModSystem;
    }

    public interface ILogger
    {
        void Error(Exception e);
    }

    /// <summary>
    /// "domain:path"; without a domain the domain is "game".
    /// </summary>
    public class AssetLocation : IEquatable<AssetLocation>
    {
        public string Domain { get; }
        public string Path { get; }

        public AssetLocation(string domainAndPath)
        {
            var colon = domainAndPath.IndexOf(':');
            Domain = colon < 0 ? "game" : domainAndPath[..colon];
            Path = domainAndPath[(colon + 1)..];
        }

        public AssetLocation(string domain, string path)
        {
            Domain = domain;
            Path = path;
        }

        public override string ToString() => Domain + ":" + Path;

        public static implicit operator string(AssetLocation location) => location?.ToString();

        public bool Equals(AssetLocation other) => other is not null && ToString() == other.ToString();

        public override bool Equals(object obj) => Equals(obj as AssetLocation);

        public override int GetHashCode() => ToString().GetHashCode();
    }

    public class CollectibleObject
    {
        public int Id;
        public AssetLocation Code;
        public JsonObject Attributes;
    }

    public class Block : CollectibleObject
    {
        /// <summary>
        /// The colour of the block's texture, a value that the host gives it.
        /// </summary>
        public int TextureColor;

        public string GetPlacedBlockName(IWorldAccessor world, BlockPos pos) => Lang.GetMatching(Code.Domain + ":block-" + Code.Path);

        /// <summary>
        /// Returns the colour the host set, the same on every call, and ignores both arguments,
        /// unlike the game, which picks a colour from the block's texture.
        /// </summary>
        public int GetRandomColor(ICoreClientAPI capi, ItemStack stack) => TextureColor;
    }

    public class ItemStack
    {
        /// <summary>
        /// The block is not kept in this stub, unlike the game's ItemStack, which holds it.
        /// </summary>
        public ItemStack(Block block)
        {
        }
    }

    public interface IBlockAccessor
    {
        /// <summary>
        /// Calls onBlock for each placed block from minPos to maxPos, both included.
        /// </summary>
        void WalkBlocks(BlockPos minPos, BlockPos maxPos, Action<Block, int, int, int> onBlock, bool centerOrder = false);
    }

    public interface IWorldAccessor
    {
        IList<Block> Blocks { get; }
        List<EntityProperties> EntityTypes { get; }
        IBlockAccessor BulkBlockAccessor { get; }
        Block GetBlock(int blockId);
        Block[] SearchBlocks(AssetLocation wildcard);
        Entity[] GetEntitiesAround(Vec3d position, float horRange, float vertRange, ActionConsumable<Entity> matches = null);
    }

    public interface IPlayer
    {
        string PlayerName { get; }
        EntityPlayer Entity { get; }
        IWorldPlayerData WorldData { get; }
    }

    public interface IWorldPlayerData
    {
        int DesiredViewDistance { get; }
    }

    public class EntityPlayer : Entity
    {
        public IPlayer Player;

        public Vec3d CameraPos => Pos.XYZ;
    }

    public class BitmapRef
    {
        public int Width;
        public int Height;
        public int[] Pixels;

        public int GetPixel(int x, int y) => Pixels[y * Width + x];
    }

    public static class JsonUtil
    {
        public static T FromString<T>(string text) => JsonConvert.DeserializeObject<T>(text);

        public static string ToString<T>(T value) => JsonConvert.SerializeObject(value, Formatting.Indented);
    }
}

namespace Vintagestory.API.Common.Entities
{
    public class EntityPos
    {
        public double X;
        public double Y;
        public double Z;

        public Vec3d XYZ => new(X, Y, Z);
    }

    public class EntityProperties
    {
        public AssetLocation Code;
        public EntityClientProperties Client;
    }

    public class EntityClientProperties
    {
        public CompositeTexture FirstTexture;
    }

    public class CompositeTexture
    {
        public BakedCompositeTexture Baked;
    }

    public class BakedCompositeTexture
    {
        public int TextureSubId;
    }

    public class Entity
    {
        public long EntityId;
        public EntityProperties Properties;
        public EntityPos Pos = new();
        public bool Alive = true;

        public AssetLocation Code => Properties.Code;

        public virtual string GetName() => Lang.GetMatching(Code.Domain + ":item-creature-" + Code.Path);
    }
}

namespace Vintagestory.API.Datastructures
{
    public class JsonObject
    {
        private readonly JToken _token;

        public JsonObject(JToken token)
        {
            _token = token;
        }

        public JsonObject this[string key] => new((_token as JObject)?[key]);

        public string AsString(string defaultValue = null) => _token?.Value<string>() ?? defaultValue;
    }
}

namespace Vintagestory.API.Config
{
    /// <summary>
    /// The language table: each domain's lang/en.json, loaded when a mod loads.
    /// </summary>
    public static class Lang
    {
        private static readonly ConcurrentDictionary<string, string> Entries = new();

        /// <summary>
        /// Host side: a key that names no domain gets the file's domain.
        /// </summary>
        public static void Load(string domain, string json)
        {
            foreach (var (key, value) in JsonConvert.DeserializeObject<Dictionary<string, string>>(json))
            {
                Entries[key.Contains(':') ? key : domain + ":" + key] = value;
            }
        }

        /// <summary>
        /// A missing key gives the key back.
        /// </summary>
        public static string GetUnformatted(string key) => Entries.TryGetValue(key, out var value) ? value : key;

        public static string Get(string key, params object[] args) =>
            args.Length == 0 ? GetUnformatted(key) : string.Format(GetUnformatted(key), args);

        /// <summary>
        /// Like Get, but also takes an entry whose key is a wildcard pattern that matches.
        /// </summary>
        public static string GetMatching(string key, params object[] args)
        {
            var match = Entries.ContainsKey(key) ? key : Entries.Keys.FirstOrDefault(k => k.Contains('*') && Util.WildcardUtil.Match(k, key));
            return Get(match ?? key, args);
        }
    }

    public static class GamePaths
    {
        public static string DataPath { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VintagestoryData");

        public static string ModConfig => Path.Combine(DataPath, "ModConfig");
    }
}

namespace Vintagestory.API.Util
{
    public static class WildcardUtil
    {
        /// <summary>
        /// Whole-string match, ignoring case, where each * stands for any run of characters.
        /// </summary>
        public static bool Match(string needle, string haystack) =>
            Regex.IsMatch(haystack, "^" + Regex.Escape(needle).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase);
    }
}

namespace Vintagestory.GameContent
{
    public class BlockMeal : API.Common.Block
    {
    }
}

namespace Vintagestory.Common
{
    public static class ListExtensions
    {
        /// <summary>
        /// A new array with count items from start on; the items themselves are not copied.
        /// </summary>
        public static T[] Copy<T>(this IReadOnlyList<T> list, int start, int count) => list.Skip(start).Take(count).ToArray();
    }
}
