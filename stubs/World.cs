// Stand-in for the game's client API (the client's world of 32-block chunks and its bitmaps), written to build and
// run the mod here. Only placed blocks are stored; positions are not negative.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

namespace Vintagestory.Client.NoObf
{
    public class ClientChunk
    {
        public readonly ConcurrentDictionary<FastVec3i, Block> Blocks = new();

        public bool Empty => Blocks.IsEmpty;
    }

    public class ClientWorldMap
    {
        public const int ChunkSize = 32;
        public const long MapSizeInChunks = 1 << 16;
        public readonly ConcurrentDictionary<long, ClientChunk> Chunks = new();

        public ClientChunk GetChunk(long index3d) => Chunks.GetValueOrDefault(index3d);

        public long ChunkIndex3D(int chunkX, int chunkY, int chunkZ) => ((long)chunkY * MapSizeInChunks + chunkZ) * MapSizeInChunks + chunkX;

        public Vec3d ChunkPosFromChunkIndex3D(long index3d) =>
            new(index3d % MapSizeInChunks, index3d / MapSizeInChunks / MapSizeInChunks, index3d / MapSizeInChunks % MapSizeInChunks);
    }

    public class ClientPlayer : IClientPlayer, IWorldPlayerData
    {
        public string PlayerName { get; set; } = "Player";
        public EntityPlayer Entity { get; set; }
        public IWorldPlayerData WorldData => this;
        public int DesiredViewDistance { get; set; } = 128;
    }

    public class ClientMain : IClientWorldAccessor, IBlockAccessor
    {
        public ClientWorldMap WorldMap { get; } = new();
        public IClientPlayer Player { get; set; }
        public IList<Block> Blocks { get; } = new List<Block>();
        public List<EntityProperties> EntityTypes { get; } = [];
        public readonly List<Entity> Entities = [];
        public IBlockAccessor BulkBlockAccessor => this;
        public long[] LoadedChunkIndices => WorldMap.Chunks.Keys.ToArray();

        public Block GetBlock(int blockId) => Blocks[blockId];

        public Block[] SearchBlocks(AssetLocation wildcard) => Blocks.ToArray().Where(b => WildcardUtil.Match(wildcard, b.Code)).ToArray();

        /// <summary>
        /// Within horRange on the ground plane and vertRange up or down.
        /// </summary>
        public Entity[] GetEntitiesAround(Vec3d position, float horRange, float vertRange, ActionConsumable<Entity> matches = null)
        {
            lock (Entities)
            {
                return Entities.Where(e =>
                    Math.Pow(e.Pos.X - position.X, 2) + Math.Pow(e.Pos.Z - position.Z, 2) <= horRange * horRange &&
                    Math.Abs(e.Pos.Y - position.Y) <= vertRange && (matches == null || matches(e))).ToArray();
            }
        }

        /// <summary>
        /// This stub ignores centerOrder and visits stored blocks chunk by chunk in dictionary
        /// order, whereas in the game true walks from the middle of the area outwards.
        /// </summary>
        public void WalkBlocks(BlockPos minPos, BlockPos maxPos, Action<Block, int, int, int> onBlock, bool centerOrder = false)
        {
            const int size = ClientWorldMap.ChunkSize;
            for (var cx = minPos.X / size; cx <= maxPos.X / size; cx++)
            for (var cy = minPos.Y / size; cy <= maxPos.Y / size; cy++)
            for (var cz = minPos.Z / size; cz <= maxPos.Z / size; cz++)
            {
                foreach (var (pos, block) in WorldMap.GetChunk(WorldMap.ChunkIndex3D(cx, cy, cz))?.Blocks ?? [])
                {
                    if (pos.X >= minPos.X && pos.Y >= minPos.Y && pos.Z >= minPos.Z && pos.X <= maxPos.X && pos.Y <= maxPos.Y && pos.Z <= maxPos.Z)
                    {
                        onBlock(block, pos.X, pos.Y, pos.Z);
                    }
                }
            }
        }
    }

    public class BitmapInternal : BitmapRef
    {
        public static BitmapInternal Create(int width, int height) => new() { Width = width, Height = height, Pixels = new int[width * height] };

        public void SetPixel(int x, int y, int color) => Pixels[y * Width + x] = color;

        public BitmapRef ToBitmap(ClientPlatform platform) => this;
    }
}

namespace Vintagestory.Client
{
    public class ClientPlatform
    {
    }

    public static class ScreenManager
    {
        public static ClientPlatform Platform { get; } = new();
    }
}
