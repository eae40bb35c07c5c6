/*
 * Flags collectibles by exact runtime type or wildcard code pattern. NamedTargetCache uses this to
 * decide which blocks it names with Lang.GetUnformatted.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Vintagestory.API.Common;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace BlockOverlay.Util
{
    internal static class UnsafeBlocks
    {
        public static HashSet<Type> Types =
        [
            typeof(BlockMeal)
        ];
        public static IEnumerable<string> Codes =
        [
            "game:claypot-*-cooked"
        ];

        public static bool IsUnsafe(CollectibleObject collectible)
        {
            // The type test is exact, so a subclass of BlockMeal is not matched by it.
            return Types.Contains(collectible.GetType())
                || Codes.Any(code => WildcardUtil.Match(code, collectible.Code.ToString()));
        }
    }
}
