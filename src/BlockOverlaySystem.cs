using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BlockOverlay.Extensions;
using BlockOverlay.Gui;
using BlockOverlay.Models;
using BlockOverlay.Models.Config;
using BlockOverlay.Models.Enums;
using BlockOverlay.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.Client.NoObf;
using Vintagestory.Common;
using EntityPlayer = Vintagestory.API.Common.EntityPlayer;

namespace BlockOverlay;

internal class BlockOverlaySystem : ModSystem
{
    private bool _loadedConfig;
    private ICoreClientAPI _api = null!;
    private GuiBlockOverlay _overlayDialog = null!;
    private GuiBlockSelector _configDialog = null!;

    private List<CodeSearchGroup> _searchGroups = new();
    public IList<SavedSearchGroup> SavedSearchGroups { get; set; } = new List<SavedSearchGroup>();
    internal int ActiveSearchGroupIndex;
    public ModConfig Config { get; set; }

    internal IReadOnlyList<CodeSearchGroup> SearchGroups
    {
        get => _searchGroups;
        // The setter copies, so later changes to the caller's list do not reach the groups.
        set => _searchGroups = value.ToList();
    }

    public override bool ShouldLoad(EnumAppSide forSide)
    {
        return forSide == EnumAppSide.Client;
    }

    public override void StartClientSide(ICoreClientAPI api)
    {
        base.StartClientSide(api);
        _api = api;

        // Both hotkeys use the same key; the config one also needs Ctrl.
        api.Input.RegisterHotKey("blocksoverlay", "Show blocks overlay", GlKeys.BracketRight, HotkeyType.DevTool);
        api.Input.RegisterHotKey("blocksoverlayconfig", "Show blocks overlay config", GlKeys.BracketRight, HotkeyType.DevTool, false, true);
        api.Input.SetHotKeyHandler("blocksoverlay", OnOverlayHotKey);
        api.Input.SetHotKeyHandler("blocksoverlayconfig", OnConfigHotKey);

        api.Event.LevelFinalize += HandleLevelFinalize;
        api.Event.LeaveWorld += SaveConfig;
    }

    private void HandleLevelFinalize()
    {
        try
        {
            var savedConfig = _api.LoadModConfig<ModConfig>("blocksoverlay.json");
            if (savedConfig == null)
            {
                savedConfig = new ModConfig();
                savedConfig.MaxSearchRadius = _api.World.Player.WorldData.DesiredViewDistance;
                savedConfig.MaxLabelRadius = 16;
            }

            Config = savedConfig;
            if (!Config.Parallelism.HasValue)
            {
                // Half the processor count, rounded up: 6 cores give 3, 5 cores give 3.
                Config.Parallelism = (int)Math.Ceiling(Environment.ProcessorCount * 0.5);
            }

            if (File.Exists(Constants.SearchGroupStoragePath))
            {
                var contents = File.ReadAllText(Constants.SearchGroupStoragePath);
                var storage = JsonUtil.FromString<ModSearchGroupStorage>(contents);
                SavedSearchGroups = storage.SavedGroups.ToList();
                // The first stored list becomes the active groups, matching ActiveSearchGroupIndex
                // at its default of 0.
                SearchGroups = SavedSearchGroups.FirstOrDefault()?.Groups?.ToList() ?? [];
            }

            _loadedConfig = true;
            // Saving right away writes the defaults on first run.
            SaveConfig();
        }
        catch (Exception e)
        {
            _api.Logger.Error(e);
            throw;
        }

        _overlayDialog = new GuiBlockOverlay(_api, this);
        _configDialog = new GuiBlockSelector(_api, this);
    }

    internal void SaveConfig()
    {
        // Until the config has loaded, Config is null and SavedSearchGroups is empty, so saving
        // would replace the stored files.
        if (!_loadedConfig)
        {
            return;
        }

        _api.StoreModConfig(Config, "blocksoverlay.json");

        var storageFile = new FileInfo(Constants.SearchGroupStoragePath);
        // Creates the storage folder if it does not exist, before writing into it.
        storageFile.Directory!.Create();

        var storage = new ModSearchGroupStorage
        {
            SavedGroups = SavedSearchGroups
        };

        File.WriteAllText(Constants.SearchGroupStoragePath, JsonUtil.ToString(storage));
    }

    /// <summary>
    /// Groups are matched by Name only. On a match only new codes are taken, duplicates are skipped
    /// by string equality, and the incoming category is ignored.
    /// </summary>
    public void AddBlockSearchGroup(CodeSearchGroup group)
    {
        var foundGroup = _searchGroups.FirstOrDefault(g => g.Name == group.Name);
        if (foundGroup != null)
        {
            // A group with the name already exists, so we're going to assume the new group should be merged with the
            // old one, so this just adds new search codes.
            var codes = foundGroup.Codes.ToList();
            foreach (var codeToAdd in group.Codes)
            {
                if (!codes.Any(b => b == codeToAdd))
                {
                    codes.Add(codeToAdd);
                }
            }

            foundGroup.Codes = codes;
            return;
        }

        _searchGroups.Add(group);
    }

    public void RemoveBlockSearchGroup(CodeSearchGroup group)
    {
        // Builds a new list, so a list already handed out through SearchGroups keeps its old
        // contents.
        _searchGroups = _searchGroups.Where(g => g.Name != group.Name).ToList();
    }

    public void CloseBlockPickerDialogAndScan()
    {
        if (_configDialog.IsOpened())
        {
            _configDialog.TryClose();
            _overlayDialog.TryOpen();
        }
    }

    public List<PositionGroup> ScanLoadedChunks(Action<ScanStep> changeStep, Action<long, long> onProgress,
        CancellationToken cancellationToken)
    {
        // Locate all blocks that match that block search codes

        var blockSearchCodes = new HashSet<string>(_searchGroups.Where(g => g.SearchCategory == SearchCategory.Block)
            .Select(g => g.Codes).SelectMany(x => x));
        if (!blockSearchCodes.Any())
        {
            return [];
        }

        var loadedChunks = _api.World.LoadedChunkIndices.ToArray();
        var chunkCount = loadedChunks.Length;
        // Chunks are 32 blocks per side, so chunk (3, 1, -2) starts at block (96, 32, -64).
        var chunkSize = 32;

        var foundBlocks = new ConcurrentDictionary<int, ConcurrentBag<FastVec3i>>();

        var clientMain = _api.World as ClientMain;
        var worldMap = clientMain.WorldMap;

        long count = 0;
        changeStep(ScanStep.ScanChunks);
        onProgress(count, chunkCount);

        var parallelOptions = new ParallelOptions
        {
            MaxDegreeOfParallelism = Config.Parallelism!.Value,
            CancellationToken = cancellationToken.CreateDependentToken()
        };
        try
        {
            Parallel.ForEach(loadedChunks, parallelOptions, chunkIndex =>
            {
                // GetChunk doesn't have a corresponding UnloadChunkCache, and this seems to crash loading a save
                // and moving around. So this just accesses the loaded chunks like scanUnloadedChunks but without
                // the cache.
                var chunk = worldMap.GetChunk(chunkIndex);
                if (chunk == null || chunk.Empty)
                {
                    // Empty or unloaded chunks still count, so progress reaches chunkCount.
                    Interlocked.Increment(ref count);
                    // onProgress is called from worker threads at the same time and must cope with
                    // that.
                    onProgress(count, chunkCount);
                    return;
                }

                var chunkPosition = worldMap.ChunkPosFromChunkIndex3D(chunkIndex);
                var startBlockPos = chunkPosition.ToVec3i().ToFastVec3i().Mul(chunkSize);
                this.ScanChunk(startBlockPos, foundBlocks, blockSearchCodes, cancellationToken);
                Interlocked.Increment(ref count);
                onProgress(count, chunkCount);
            });
        }
        catch (OperationCanceledException)
        {
            // We don't care - just exiting this loop, since we've got a cancellable token that's going to discard these results
        }

        // Cancellation is swallowed above, so this check is what turns a cancelled scan into an
        // empty result.
        if (cancellationToken.IsCancellationRequested)
        {
            return [];
        }

        changeStep(ScanStep.BuildGroups);
        // Grouping reports its own counts, starting again from zero.
        onProgress(0, 0);

        return GrowBlockGroups(foundBlocks, onProgress, cancellationToken).ToList();
    }

    private void ScanChunk(FastVec3i startBlockPos, ConcurrentDictionary<int, ConcurrentBag<FastVec3i>> foundBlocks,
        HashSet<string> blockSearchCodes, CancellationToken cancellationToken)
    {
        var chunkSize = 32;

        var endPos = startBlockPos.AddCopy(new FastVec3i(chunkSize, chunkSize, chunkSize));
        // Chunk distance is measured from the middle of the chunk, 16 blocks in on each axis.
        var midChunkPos = startBlockPos.AddCopy(new FastVec3i(chunkSize / 2, chunkSize / 2, chunkSize / 2));
        var playerPos = _api.GetPlayerPositioni();

        var isLessThanOneChunkDistanceLimit = Config.MaxSearchRadius < chunkSize;
        // For radii under one chunk, chunks are still kept if their middle is within 32 blocks,
        // and each match is then tested against the real radius. With radius 10 the chunk test
        // uses 1024 and the block test uses 100. With radius 32 or more, only the chunk-middle
        // test applies.
        var maxSearchDistSquared = isLessThanOneChunkDistanceLimit ? chunkSize * chunkSize : Config.MaxSearchRadius * Config.MaxSearchRadius;
        var actualMaxSearchDistSquared = isLessThanOneChunkDistanceLimit ? Config.MaxSearchRadius * Config.MaxSearchRadius : maxSearchDistSquared;
        if (midChunkPos.DistanceSq(playerPos.X, playerPos.Y, playerPos.Z) > maxSearchDistSquared)
        {
            // This chunk is too far away to do anything with it.
            return;
        }

        if (cancellationToken.IsCancellationRequested)
        {
            return;
        }

        // Clutter blocks share one code and keep their variant in the type attribute, so a clutter
        // variant code is matched against that attribute.
        var clutterSearch = blockSearchCodes.Any(code => code.StartsWith("game:clutter-"));
        var found = false;
        _api.World.BulkBlockAccessor.WalkBlocks(startBlockPos.AsBlockPos(), endPos.AsBlockPos(), (block, x, y, z) =>
        {
            if (cancellationToken.IsCancellationRequested || block?.Code == null)
            {
                return;
            }

            if (blockSearchCodes.Contains(block.Code.ToString()))
            {
                if (isLessThanOneChunkDistanceLimit)
                {
                    // Additional distance check for situations when someone wants to look at blocks nearby
                    if (playerPos.DistanceSq(x, y, z) > actualMaxSearchDistSquared)
                    {
                        return;
                    }
                }

                found = true;
            }
            else if (clutterSearch && block.Code.Domain.Equals("game") &&
                     block.Code.Path.Equals("clutter"))
            {
                var type = block.Attributes["type"].AsString();
                var clutterSearchBlockCode = "game:clutter-" + type;
                if (blockSearchCodes.Contains(clutterSearchBlockCode))
                {
                    found = true;
                }
            }

            if (found)
            {
                // found is shared across callback calls, so it must be reset after each match or
                // the next block would be recorded too.
                found = false;
                foundBlocks.GetOrAdd(block.Id, key => new ConcurrentBag<FastVec3i>())
                    .Add(new FastVec3i(x, y, z));
            }
        });
    }

    private List<PositionGroup> GrowBlockGroups(ConcurrentDictionary<int, ConcurrentBag<FastVec3i>> positionsByBlockId, Action<long, long> onProgress, 
        CancellationToken cancellationToken)
    {
        // Purpose of this method: Segregate positions using the 6 direct and 12 indirect neighbors until all directly
        // touching positions are grouped together. This is what eventually is used to draw a nice rough outline.
        var originalPositionsByBlock = positionsByBlockId.ToDictionary(group => _api.World.GetBlock(group.Key), group =>
        {
            if (group.Value.TryGetNonEnumeratedCount(out var count) && count > Config.LargeBlockGroupThreshold)
            {
                // Above LargeBlockGroupThreshold only every 100th position in bag order is kept
                // (5000 positions keep 50), so groups are built from a sparse subset whose spacing
                // follows bag order, not space.
                return group.Value.Where((x, i) => i % 100 == 0).ToHashSet();
            }

            return group.Value.ToHashSet();
        });

        var foundBlockGroups = new ConcurrentBag<PositionGroup>();
        var neighbors = Vec3i.DirectAndIndirectNeighbours.Select(n => n.ToFastVec3i()).ToArray();

        long found = 0, done = 0;

        var parallelOptions = new ParallelOptions
        {
            MaxDegreeOfParallelism = Config.Parallelism!.Value,
            CancellationToken = cancellationToken.CreateDependentToken()
        };

        try
        {
            // Each block id is flood-filled on its own with its own touched set, so a group never
            // mixes block types.
            Parallel.ForEach(originalPositionsByBlock, parallelOptions, (pair, _, _) =>
            {
                // A "touched" position has already been handled by the groupings.
                var touchedPositions = new HashSet<FastVec3i>();
                var block = pair.Key;
                var originalPositions = pair.Value;

                var positionsToCheck = new Queue<FastVec3i>();
                // The total grows as each block id starts, so progress totals are not final until
                // every id has begun.
                Interlocked.Add(ref found, originalPositions.Count);
                onProgress(done, found);

                // The colour is looked up once per block id and shared by all of its groups.
                var color = BuiltinColorMap.GetCachedColorForBlock(_api, block, Config.Colors, Config.OutlineLightnessThreshold);
                foreach (var position in originalPositions)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    if (touchedPositions.Contains(position))
                    {
                        continue;
                    }

                    var group = new PositionGroup
                    {
                        SearchCategory = SearchCategory.Block,
                        Block = block,
                        Name = block.GetPlacedBlockName(_api.World, position.AsBlockPos()),
                        Positions = [position],
                        ColorRGBA = color
                    };
                    positionsToCheck.Enqueue(position);

                    while (positionsToCheck.Any())
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            // Clearing the queue still lets the partial group be added below; the
                            // outer check then stops the loop.
                            positionsToCheck.Clear();
                            break;
                        }

                        var checkingPos = positionsToCheck.Dequeue();
                        // A position can be queued twice by two neighbours before it is touched,
                        // so it is checked again when dequeued.
                        if (touchedPositions.Contains(checkingPos))
                        {
                            continue;
                        }
                        
                        Interlocked.Increment(ref done);
                        onProgress(done, found);

                        var neighborPositions = neighbors.Select(n => checkingPos.AddCopy(n))
                            .ToArray();

                        touchedPositions.Add(checkingPos);
                        group.AddPosition(checkingPos);

                        foreach (var neighbor in neighborPositions)
                        {
                            if (originalPositions.Contains(neighbor) && !touchedPositions.Contains(neighbor))
                            {
                                positionsToCheck.Enqueue(neighbor);
                            }
                        }
                    }

                    group.CalculateCenter();
                    foundBlockGroups.Add(group);
                }
            });
        }
        catch (OperationCanceledException)
        {
            // We don't care - just exiting this loop, since we've got a cancellable token that's going to discard these results
        }

        return foundBlockGroups.ToList();
    }

    public List<PositionGroup> ScanNearbyEntities()
    {
        var playerPos = _api.GetPlayerPosition();

        var entityIds = new HashSet<string>(_searchGroups.Where(g => g.SearchCategory == SearchCategory.Entity)
            .SelectMany(g => g.Codes));
        if (!entityIds.Any())
        {
            return [];
        }

        var ourself = _api.World.Player.Entity;
        // The same radius limits both horizontal and vertical range, and the local player is
        // excluded.
        return _api.World.GetEntitiesAround(playerPos.ToVec3d(), Config.MaxSearchRadius, Config.MaxSearchRadius,
            entity => entity.Alive && entityIds.Contains(entity.Code.ToString()) &&
                      (entity is not EntityPlayer player || player != ourself)).Select(entity =>
            {
                var colorRgba = BuiltinColorMap.GetCachedColorForEntity(_api, entity, Config.Colors, Config.OutlineLightnessThreshold);
                // Players are labelled with their player name rather than the entity name.
                if (entity is EntityPlayer player)
                {
                    return new PositionGroup
                    {
                        SearchCategory = SearchCategory.Entity,
                        Name = player.Player.PlayerName,
                        Entity = player,
                        ColorRGBA = colorRgba
                    };
                }

                return new PositionGroup
                {
                    SearchCategory = SearchCategory.Entity,
                    Name = entity.GetName(),
                    Entity = entity,
                    ColorRGBA = colorRgba
                };
            })
            .ToList();
    }

    private bool OnOverlayHotKey(KeyCombination key)
    {
        if (_overlayDialog.IsOpened())
        {
            _overlayDialog.TryClose();
        }
        else
        {
            // Opening either dialog by hotkey closes the other, so the two are never open together
            // that way.
            if (_configDialog.IsOpened())
            {
                _configDialog.TryClose();
            }

            _overlayDialog.TryOpen();
            _overlayDialog.ignoreNextKeyPress = true;
        }

        return true;
    }

    private bool OnConfigHotKey(KeyCombination key)
    {
        if (_configDialog.IsOpened())
        {
            _configDialog.TryClose();
        }
        else
        {
            if (_overlayDialog.IsOpened())
            {
                _overlayDialog.TryClose();
            }

            _configDialog.TryOpen();
            var hotKey = _api.Input.GetHotKeyByCode("blocksoverlayconfig");
            _configDialog.ignoreNextKeyPress = !hotKey.CurrentMapping.Ctrl && !hotKey.CurrentMapping.Alt;
        }

        return true;
    }

    public override void Dispose()
    {
        base.Dispose();
        // The dialogs and the API are only set once the client side starts and the level
        // finalizes, so they may still be null here.
        _overlayDialog?.Dispose();
        _configDialog?.Dispose();
        if (_api != null)
        {
            _api.Input.HotKeys.Remove("blocksoverlay");
            _api.Input.HotKeys.Remove("blocksoverlayconfig");
            _api.Event.LevelFinalize -= HandleLevelFinalize;
            _api.Event.LeaveWorld -= SaveConfig;
        }
    }
}
