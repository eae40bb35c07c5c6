/*
 * Looks up translations under the mod's own domain, so key "title" becomes "blocksoverlay:title".
 */
using Vintagestory.API.Config;

namespace BlockOverlay.Util
{
    internal static class LangUtils
    {
        public static string Get(string langKey, params object[] args)
        {
            return Lang.Get($"{Constants.ModDomain}:{langKey}", args);
        }
    }
}
