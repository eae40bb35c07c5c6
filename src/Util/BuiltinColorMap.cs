/*
 * Picks an RGBA overlay color for a block or entity code. A user-configured color that matches the
 * code wins, then the built-in table below. If neither matches, a color is sampled from the
 * block's or entity's texture and its HSV value is raised to a threshold. Results are memoized per
 * code in one process-wide cache shared by blocks and entities. Because of that cache, later
 * changes to the configured colors or the threshold do not affect codes already cached.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.API.Common.Entities;

namespace BlockOverlay.Util
{
    internal static class BuiltinColorMap
    {
        /// <summary>
        /// Each key is tested against the full code string as a substring, or as a wildcard pattern
        /// if it holds '*'. The hyphens around mineral names bound the match, so "-galena-" does
        /// not match a code containing "-galena_nativesilver-", which has its own entry.
        /// </summary>
        public static IDictionary<string, double[]> Colors = new Dictionary<string, double[]>{
            // Ores
            { "ore-quartz", ColorUtil.Hex2Doubles("#ffffff") },
            { "ore-alum", ColorUtil.Hex2Doubles("#f4f5f0") },
            { "ore-stibnite", ColorUtil.Hex2Doubles("#939696") },
            { "ore-lignite", ColorUtil.Hex2Doubles("#5c1d02") },
            { "ore-bituminouscoal", ColorUtil.Hex2Doubles("#1c1918") },
            { "ore-anthracite", ColorUtil.Hex2Doubles("#33302e") },
            { "ore-sulfur", ColorUtil.Hex2Doubles("#edcd4e") },
            { "ore-sylvite", ColorUtil.Hex2Doubles("#ba6622") },
            { "ore-borax", ColorUtil.Hex2Doubles("#e3dfdc") },
            { "ore-kernite", ColorUtil.Hex2Doubles("#e3dfdc") },
            { "ore-graphite", ColorUtil.Hex2Doubles("#414545") },
            { "ore-cinnabar", ColorUtil.Hex2Doubles("#96153a") },
            { "ore-corundum", ColorUtil.Hex2Doubles("#ad2a42") },
            { "ore-lapislazuli", ColorUtil.Hex2Doubles("#2828d4") },
            { "ore-olivine", ColorUtil.Hex2Doubles("#495e3a") },
            { "ore-fluorite", ColorUtil.Hex2Doubles("#57849c") },
            { "ore-phosphorite", ColorUtil.Hex2Doubles("#54755e") },
            { "-bismuthinite-", ColorUtil.Hex2Doubles("#939ea3") },
            { "-cassiterite-", ColorUtil.Hex2Doubles("#5c6569") },
            { "-sphalerite-", ColorUtil.Hex2Doubles("#856e7d") },
            { "-rocksalt_sylvite-", ColorUtil.Hex2Doubles("#ba6622") },
            { "-nativecopper-", ColorUtil.Hex2Doubles("#f24f1d") },
            { "-malachite-", ColorUtil.Hex2Doubles("#1d7860") },
            { "-galena-", ColorUtil.Hex2Doubles("#636273") },
            { "-galena_nativesilver-", ColorUtil.Hex2Doubles("#636273") },
            { "-quartz_nativesilver-", ColorUtil.Hex2Doubles("#aaaab3") },
            { "-quartz_nativegold-", ColorUtil.Hex2Doubles("#ffbe1c") },
            { "-limonite-", ColorUtil.Hex2Doubles("#f2a463") },
            { "-hematite-", ColorUtil.Hex2Doubles("#f2a463") },
            { "-magnetite-", ColorUtil.Hex2Doubles("#f2a463") },
            { "-chromite-", ColorUtil.Hex2Doubles("#dbd0a9") },
            { "-rhodochrosite-", ColorUtil.Hex2Doubles("#ed7496") },
            { "-ilmenite-", ColorUtil.Hex2Doubles("#626970") },
            { "-stibnite-", ColorUtil.Hex2Doubles("#939696") },
            { "-uranium-", ColorUtil.Hex2Doubles("#2ead0e") },
            { "-pentlandite-", ColorUtil.Hex2Doubles("#a7ab6f") },
            { "-wolframite-", ColorUtil.Hex2Doubles("#8c8aa6") },

            // Blocks
            { "statictranslocator", ColorUtil.Hex2Doubles("#00d4ad") }
        };

        /// <summary>
        /// Returns null when neither the configured colors nor the built-in table match. It throws
        /// ArgumentException when the matched configured value is malformed.
        /// </summary>
        private static double[]? FindRgbaColorForCode(AssetLocation code, IDictionary<string, string> configuredColors)
        {
            // Configured entries with a null value are skipped. When nothing matches,
            // FirstOrDefault yields the default pair, whose null Value is what the next check
            // tests for.
            var preferredColor = configuredColors.FirstOrDefault(pair => pair.Value != null && (pair.Key.Contains('*')
                ? WildcardUtil.Match(pair.Key, code)
                : code.ToString().Contains(pair.Key)));

            if (preferredColor.Value != null)
            {
                // Only the leading '#' and a length of 7 or 9 are checked. For example, "#1d7860"
                // and "#1d786080" pass, while "1d7860" or "#fff" throw.
                if (!preferredColor.Value.StartsWith('#') || (preferredColor.Value.Length != 7 && preferredColor.Value.Length != 9))
                    throw new ArgumentException($"The color matched for {code} ({preferredColor.Key}) is invalid. Value must be a valid hex color string.");

                var rgba = ColorUtil.Hex2Doubles(preferredColor.Value);
                // Whatever alpha the hex carried, a four-element result is made fully opaque.
                if (rgba.Length == 4)
                    rgba[3] = 1;

                return rgba;
            }

            // This is the built-in fallback, with the same substring or wildcard matching. Its
            // Value is null when no key matches.
            return Colors
                .FirstOrDefault(pair => pair.Key.Contains('*')
                    ? WildcardUtil.Match(pair.Key, code)
                    : code.ToString().Contains(pair.Key)).Value;
        }

        /// <summary>
        /// Keyed by the code's string form, and used by both the block and entity lookups.
        /// </summary>
        private static readonly ConcurrentDictionary<string, double[]> _colorCache = new();

        /// <summary>
        /// The configured colors and threshold only matter the first time a given block code is
        /// resolved; after that the cached array is returned. The threshold is a 0–1 fraction
        /// scaled to a byte, so 0.4 becomes (byte)102.
        /// </summary>
        public static double[] GetCachedColorForBlock(ICoreClientAPI capi, Block block, IDictionary<string, string> configuredColors, float hsvThreshold)
        {
            return _colorCache.GetOrAdd(block.Code, key =>
            {
                var color = FindRgbaColorForCode(block.Code, configuredColors);

                if (color == null)
                {
                    color = ColorUtil.ToRGBADoubles(
                        ColorUtil.ColorOverlay(block.GetRandomColor(capi, new ItemStack(block)), -1, 0.4f)
                    );

                    // The sampled color is forced opaque before its brightness is adjusted.
                    color[3] = 1;

                    // With a threshold of 0.4 (byte 102), a sampled color with HSV value 60 keeps
                    // its hue and saturation but takes value 102, while one with value 150 is left
                    // unchanged.
                    color = ColorUtils.RaiseColorValueToThreshold(color, (byte)(hsvThreshold * 255));
                }

                return color ?? ColorUtil.WhiteArgbDouble;
            });
        }

        /// <summary>
        /// Follows the same steps as the block version, but samples from the entity texture atlas
        /// using the entity's first baked texture.
        /// </summary>
        public static double[] GetCachedColorForEntity(ICoreClientAPI capi, Entity entity, IDictionary<string, string> configuredColors, float hsvThreshold)
        {
            return _colorCache.GetOrAdd(entity.Code, key =>
            {
                var color = FindRgbaColorForCode(entity.Code, configuredColors);

                if (color == null)
                {
                    color = ColorUtil.ToRGBADoubles(capi.EntityTextureAtlas.GetRandomColor(entity.Properties.Client.FirstTexture.Baked.TextureSubId));

                    color[3] = 1;

                    color = ColorUtils.RaiseColorValueToThreshold(color, (byte)(hsvThreshold * 255));
                }

                return color ?? ColorUtil.WhiteArgbDouble;
            });
        }
    }
}
