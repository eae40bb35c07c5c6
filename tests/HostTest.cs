using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BlockOverlay.Models;
using BlockOverlay.Models.Enums;
using Vintagestory.API.Client;
using Vintagestory.API.Config;
using Vintagestory.Client;
using Xunit;

// The language table, GamePaths and the colour cache are static, as in the game.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BlockOverlay.Tests;

/// <summary>
/// Loads the mod from the test's output folder into the stand-in host. The data folder is one for the run, since the
/// saved groups path is fixed at first use, and is emptied before each test.
/// </summary>
public abstract class HostTest : IDisposable
{
    private static readonly string RunDataPath = Path.Combine(Path.GetTempPath(), "blocksoverlay-tests-" + Environment.ProcessId);
    protected ClientHost Host;

    protected HostTest()
    {
        GamePaths.DataPath = RunDataPath;
        if (Directory.Exists(RunDataPath))
            Directory.Delete(RunDataPath, true);
    }

    protected static string ConfigFile => Path.Combine(GamePaths.ModConfig, "blocksoverlay.json");

    internal BlockOverlaySystem ModSystem => Host.Api.GetModSystem<BlockOverlaySystem>();

    protected List<string> Buttons => Host.Elements.OfType<GuiElementTextButton>().Select(b => b.Text).ToList();

    protected string Header => Host.Elements.OfType<GuiElementDynamicText>().Single().Text;

    /// <summary>
    /// Writes the config first when one is given.
    /// </summary>
    protected ClientHost Start(string configJson = null)
    {
        if (configJson != null)
        {
            Directory.CreateDirectory(GamePaths.ModConfig);
            File.WriteAllText(ConfigFile, configJson);
        }

        return Host = new ClientHost(AppContext.BaseDirectory);
    }

    internal void Search(SearchCategory category, params string[] codes) =>
        ModSystem.AddBlockSearchGroup(new CodeSearchGroup { Name = string.Join(",", codes), SearchCategory = category, Codes = codes });

    protected void RunUntil(Func<bool> condition)
    {
        var clock = Stopwatch.StartNew();
        while (!condition() && clock.ElapsedMilliseconds < 5000)
            Host.Run(20);
        Assert.True(condition());
    }

    public void Dispose() => Host?.LeaveWorld();
}
