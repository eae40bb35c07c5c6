/*
 * Builds a searchable list of named groups of block, entity and clutter codes from the client's
 * loaded world, then filters it by user text. Blocks and entities are grouped by their translated
 * names, so codes sharing one display name land in one group. The list is built lazily on the
 * first search and kept until Dispose clears it; the next search after that rebuilds it. Text
 * containing ':' is treated as a code query, and '*' in it hands off to the world's block search.
 * Other text matches group names or codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BlockOverlay.Models;
using BlockOverlay.Models.Enums;

using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;

namespace BlockOverlay.Util
{
    internal partial class NamedTargetCache : IDisposable
    {
        /// <summary>
        /// Holds either a Block or an EntityProperties. Name starts as a lang key and is then
        /// overwritten with its translation before grouping.
        /// </summary>
        private class PartialBlockGroup
        {
            public Block Block;
            public EntityProperties EntityProperties;
            public string Name;
        }

        /// <summary>
        /// Built lazily by FilterBlocksBySearchText. It is treated as missing when null or empty.
        /// </summary>
        private IList<CodeSearchGroup> _searchableThings;

        private static IEnumerable<CodeSearchGroup> GetBlocks(ICoreClientAPI api)
        {
            // A block with code game:rock-granite gets the lang key "game:block-rock-granite".
            var blockNames = api.World.Blocks
                .Where(b => b.Code != null)
                .Select(b => new PartialBlockGroup
                {
                    Block = b,
                    Name = b.Code.Domain + ":block-" + b.Code.Path
                })
                .ToList();

            foreach (var pb in blockNames)
            {
                pb.Name = UnsafeBlocks.IsUnsafe(pb.Block)
                    ? Lang.GetUnformatted(pb.Name)
                    : Lang.GetMatching(pb.Name);
            }

            // Blocks whose translations coincide end up in one group listing all their codes.
            return blockNames
                .GroupBy(b => b.Name)
                .Select(g => new CodeSearchGroup
                {
                    SearchCategory = SearchCategory.Block,
                    Name = g.Key,
                    Codes = g.Select(b => b.Block.Code.ToString()).ToList()
                });
        }

        private static IEnumerable<CodeSearchGroup> GetEntities(ICoreClientAPI api)
        {
            // Entity lang keys use the item-creature prefix, so game:wolf-male becomes
            // "game:item-creature-wolf-male".
            var entityNames = api.World.EntityTypes
                .Where(e => e.Code != null)
                .Select(e => new PartialBlockGroup
                {
                    EntityProperties = e,
                    Name = e.Code.Domain + ":item-creature-" + e.Code.Path
                })
                .ToList();

            foreach (var pb in entityNames)
            {
                pb.Name = Lang.GetUnformatted(pb.Name);
            }

            return entityNames
                .GroupBy(e => e.Name)
                .Select(g => new CodeSearchGroup
                {
                    SearchCategory = SearchCategory.Entity,
                    Name = g.Key,
                    Codes = g.Select(e => e.EntityProperties.Code.ToString()).ToList()
                });
        }

        /// <summary>
        /// Clutter blocks share the code game:clutter and keep their variant in the type attribute, so each type
        /// becomes a group of its own with the code game:clutter-type, which the scan matches against that attribute.
        /// </summary>
        private static IEnumerable<CodeSearchGroup> GetClutter(ICoreClientAPI api)
        {
            return api.World.Blocks
                .Where(b => b.Code != null && b.Code.Domain.Equals("game") && b.Code.Path.Equals("clutter"))
                .Select(b => b.Attributes["type"].AsString())
                .Distinct()
                .Select(type => new CodeSearchGroup
                {
                    SearchCategory = SearchCategory.Block,
                    Name = Lang.GetMatching("game:block-clutter-" + type),
                    Codes = ["game:clutter-" + type]
                });
        }

        /// <summary>
        /// Text shorter than two characters yields nothing. Text with ':' and '*' yields a single
        /// group named by the text. Text with ':' alone yields one single-code group per matching
        /// code. Other text yields whole groups whose name or codes contain it. The text must not
        /// be null, because ToLowerInvariant runs on it before any check.
        /// </summary>
        public IEnumerable<CodeSearchGroup> FilterBlocksBySearchText(ICoreClientAPI api, string text)
        {
            // Built before the length check, so even a one-character search fills the list.
            if (_searchableThings is null || !_searchableThings.Any())
                _searchableThings = GetBlocks(api)
                    .Concat(GetEntities(api))
                    .Concat(GetClutter(api))
                    .ToList();

            var searchText = text.ToLowerInvariant();

            if (string.IsNullOrEmpty(searchText) || searchText.Length <= 1)
                return [];

            if (text.Contains(':'))
            {
                if (text.Contains('*'))
                {
                    // The raw text goes to the world's block search, so this path finds blocks
                    // only, never entities or the clutter groups.
                    var foundBlocks = api.World.SearchBlocks(new AssetLocation(text))
                        .ToArray();

                    if (!foundBlocks.Any())
                        return [];

                    return [new CodeSearchGroup
                    {
                        SearchCategory = SearchCategory.Block,
                        Name = text,
                        Codes = foundBlocks.Select(block => block.Code.ToString()).Distinct().ToArray()
                    }];
                }

                // Matching is case-insensitive. A search such as "game:rock" produces a separate
                // group for each matching code, e.g. one for "game:rock-granite".
                return _searchableThings
                    .Where(thing => thing.Codes.Any(code => code.Contains(searchText, StringComparison.OrdinalIgnoreCase)))
                    .SelectMany(thing =>
                        thing.Codes
                            .Where(code => code.Contains(searchText, StringComparison.OrdinalIgnoreCase))
                            .Select(code => new CodeSearchGroup
                            {
                                SearchCategory = thing.SearchCategory,
                                Name = code,
                                Codes = [code]
                            }));
            }

            // Names are compared case-insensitively. Codes use the default ordinal, case-sensitive
            // Contains against the lower-cased text.
            return _searchableThings.Where(item =>
                item.Name.Contains(searchText, StringComparison.OrdinalIgnoreCase) ||
                item.Codes.Any(code => code.Contains(searchText)));
        }

        /// <summary>
        /// Only empties the list; a later search rebuilds it.
        /// </summary>
        public void Dispose()
        {
            _searchableThings?.Clear();
        }
    }
}
