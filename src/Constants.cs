/*
 * Gathers the mod's shared codes, file names and GUI measurements in one place so the rest of the
 * code reads them by name.
 */
namespace BlockOverlay
{
    internal static class Constants
    {
        public const string ModDomain = "blocksoverlay";

        public const string HotKeyCodeOverlay = "blocksoverlay";
        public const string HotKeyCodeConfig = "blocksoverlayconfig";
        public const string ConfigPath = "blocksoverlay.json";

        public const int GuiInputHeight = 30;
        public const int GuiLabelSpacing = 3;

        public const int GuiScrollOffset = 4;
        public const int GuiScrollWidth = 14;

        /// <summary>
        /// These are readonly statics rather than constants because their values come from the
        /// game's GuiStyle and are computed when the class is first used.
        /// </summary>
        public static readonly double GuiLabelHeight = Vintagestory.API.Client.GuiStyle.SmallFontSize + 4;
        public static readonly double GuiPadding = Vintagestory.API.Client.GuiStyle.ElementToDialogPadding;
        public static readonly double GuiElementSpacing = Vintagestory.API.Client.GuiStyle.HalfPadding;

        public static readonly string SearchGroupStoragePath = System.IO.Path.Combine(Vintagestory.API.Config.GamePaths.DataPath, "ModData", "blocksoverlay", "searchgroups.json");
    }
}
