using System;
using System.Linq;
using System.Threading;
using BlockOverlay.Models.Enums;
using Vintagestory.API.MathTools;
using Xunit;

namespace BlockOverlay.Tests;

/// <summary>
/// The overlay, opened with ]: its header, outlines and labels. The camera looks along -Z.
/// </summary>
public class OverlayTests : HostTest
{
    /// <summary>
    /// Until the outlines are drawn and the header, which refreshes every 200 ms, shows the finished scan.
    /// </summary>
    private void OpenOverlayAndScan(int groups)
    {
        Host.MovePlayer(16, 16, 40);
        Assert.True(Host.PressKey("]"));
        RunUntil(() => Header.StartsWith($"Groups found: {groups}\n") && !Header.Contains('[') && Host.LastFrame.Any(c => c.Kind == "mesh"));
    }

    [Fact]
    public void HeaderShowsGroupsFoundAndSearchesAndSecondPressCloses()
    {
        Start();
        Host.PlaceBlock("game:ovtest-stone", 16, 16, 30);
        Host.PlaceBlock("game:ovtest-stone", 20, 16, 30);
        Search(SearchCategory.Block, "game:ovtest-stone");

        OpenOverlayAndScan(2);

        Assert.Equal(["Groups found: 2", "Searching for 1 thing:", "• game:ovtest-stone", ""], Header.Split('\n').Select(l => l.TrimEnd('\r')));

        Host.PressKey("]");
        Host.Run(0);
        Assert.Empty(Host.Api.OpenedGuis);
        Assert.Empty(Host.Api.Renderers);
        Assert.Empty(Host.LastFrame);
    }

    [Fact]
    public void ReopeningBeforeTheNextFrameOutlinesAgain()
    {
        Start();
        Host.PlaceBlock("game:ovtest-reopen", 16, 16, 30);
        Search(SearchCategory.Block, "game:ovtest-reopen");
        OpenOverlayAndScan(1);

        // The renderers are removed on the next frame, after the new scan has run.
        Host.PressKey("]");
        Assert.True(Host.PressKey("]"));
        Thread.Sleep(500);
        Host.Run(0);

        RunUntil(() => Host.LastFrame.Any(c => c.Kind == "mesh"));
    }

    [Fact]
    public void AColorThatIsNotHexShowsTheScanError()
    {
        Start("""{ "Colors": { "ovtest-bad": "red" } }""");
        Host.PlaceBlock("game:ovtest-bad", 16, 16, 30);
        Search(SearchCategory.Block, "game:ovtest-bad");

        Host.PressKey("]");

        RunUntil(() => Header.StartsWith("Scan error: ") && Header.Contains("The color matched for game:ovtest-bad (ovtest-bad) is invalid."));
    }

    [Fact]
    public void EachGroupIsOutlinedInItsColorAndLabelledWithinRange()
    {
        Start("""{ "Colors": { "ovtest-own": "#ff0000" } }""");
        Host.PlaceBlock("game:ore-poor-galena-ovtest", 16, 16, 30);
        Host.PlaceBlock("game:ore-poor-galena-ovtest-own", 16, 16, 5);
        // Without a colour of its own, a block takes its texture colour mixed with white and lifted to 140 of 255.
        Host.PlaceBlock("game:ovtest-plain", 30, 16, 5, color: ColorUtil.ToRgba(255, 0, 0, 0));
        Search(SearchCategory.Block, "game:ore-poor-galena-ovtest", "game:ore-poor-galena-ovtest-own", "game:ovtest-plain");

        OpenOverlayAndScan(3);

        var outlines = Host.LastFrame.Where(c => c.Kind == "mesh").ToList();
        Assert.Equal(3, outlines.Count);
        Assert.Contains(outlines, c => c.Color.Zip(ColorUtil.Hex2Doubles("#8c8c8c")).All(p => Math.Abs(p.First - p.Second) < 1e-6));
        Assert.Contains(outlines, c => c.Color.Zip(ColorUtil.Hex2Doubles("#636273")).All(p => Math.Abs(p.First - p.Second) < 1e-6));
        Assert.Contains(outlines, c => c.Color.SequenceEqual(ColorUtil.Hex2Doubles("#ff0000")));
        var label = Assert.Single(Host.LastFrame, c => c.Kind == "2d");
        Assert.StartsWith("game:block-ore-poor-galena-ovtest ", label.What);
    }
}
