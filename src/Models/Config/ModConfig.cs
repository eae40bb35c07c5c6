using Vintagestory.API.MathTools;
using System.Collections.Generic;

namespace BlockOverlay.Models.Config
{
  /// <summary>
  /// ScanDelay is in milliseconds. A rescan starts once that much time has passed since the
  /// previous scan finished, and this is checked every ScanDelay / 10 ms, so the default 20000
  /// rescans 20 to 22 seconds apart. Members marked Obsolete with error set to true cause a compile
  /// error wherever they are referenced. DebugOverlayPosition is a pixel offset from the top left,
  /// and the debug text area shrinks by the same amount. 140 / 255 is about 0.55. Colors is a
  /// public field mapping keys to hex color strings.
  /// </summary>
  class ModConfig {
    /// <summary>
    /// How often to scan loaded chunks
    /// </summary>
    public int ScanDelay { get; set; } = 20000;
    /// <summary>
    /// The distance around the position to compact groups. Will be remove in the future
    /// </summary>
    [System.Obsolete("Wireframe blocks are not compactable", true)]
    public int? CompactionDistance { get; set; } = null;
    /// <summary>
    /// The max distance from your position to search for things
    /// </summary>
    public int MaxSearchRadius { get; set; } = 120;
    /// <summary>
    /// The max distance from your position to show the label
    /// </summary>
    public int MaxLabelRadius { get; set; } = 16;
    /// <summary>
    /// Obsolete
    /// </summary>
    [System.Obsolete("Wireframe blocks are not compactable", true)]
    public bool ShouldCompactFarGroups { get; set; } = true;
    /// <summary>
    /// Whether to show the debug header to the top left
    /// </summary>
    public bool ShouldShowDebugText { get; set; } = true;
    /// <summary>
    /// Whether to show entity lines, which are the lines coming from entity RenderDots
    /// </summary>
    public bool ShouldShowEntityLines { get; set; }
    /// <summary>
    /// A scale multiplier for the RenderDots on top of entities
    /// </summary>
    public float DotScale { get; set; } = 1f;
    /// <summary>
    /// The scale multiplier of the rendered labels above everything
    /// </summary>
    public float LabelScale { get; set; } = 1f;
    /// <summary>
    /// Obsolete
    /// </summary>
    public int SearchDebounceMs { get; set; } = 500;
    /// <summary>
    /// Whether to automatically perform searches when the search box changes
    /// Obsolete
    /// </summary>
    public bool SearchAutomatically { get; set; } = true;
    /// <summary>
    /// How many times a search query should be made over multiple threads
    /// By default, the ThreadCount of the Parallel library
    /// </summary>
    public int? Parallelism { get; set; }
    /// <summary>
    /// The number of positions before the positions are streamed (obsolete)
    /// </summary>
    public int LargeBlockGroupThreshold { get; set; } = 500_000;
    /// <summary>
    /// Obsolete
    /// </summary>
    public float OutlineLightnessThreshold { get; set; } = 140 / 255f;
    /// <summary>
    /// The location of the debug header HUD
    /// </summary>
    public Vec2i DebugOverlayPosition { get; set; } = new Vec2i(10, 10);
    /// <summary>
    /// Whether to automatically focus dialogs such as color themes which
    /// may be essential for usage
    /// </summary>
    public bool AutoFocusDialogs { get; set; } = true;
    /// <summary>
    /// The custom colors for each search that isn't picked by the color picker
    /// By default, it's just the color of statictranslocator underlay, which is why it's hard coded here
    /// </summary>
    public Dictionary<string, string> Colors = new Dictionary<string, string>() {
      { "statictranslocator", "#00d4ad" }
    };
  }
}
