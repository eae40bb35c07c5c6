/*
 * Calls the mod's scan of loaded chunks directly, on blocks placed around a player at (16, 16,
 * 16). The tests check the radius cutoff, how touching blocks of one type join into a group, that
 * two types stay apart, and that clutter is matched by its type attribute.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BlockOverlay.Models;
using BlockOverlay.Models.Enums;
using Xunit;

namespace BlockOverlay.Tests;

/// <summary>
/// The rules of ScanLoadedChunks, on a world filled through the host.
/// </summary>
public class ScanTests : HostTest
{
    public ScanTests()
    {
        // Each test gets a fresh host with the player in chunk (0, 0, 0).
        Start();
        Host.MovePlayer(16, 16, 16);
    }

    /// <summary>
    /// Both callbacks do nothing and the token never cancels, so the call only returns the groups.
    /// </summary>
    private List<PositionGroup> Scan() => ModSystem.ScanLoadedChunks(_ => { }, (_, _) => { }, CancellationToken.None);

    [Fact]
    public void BlocksBeyondTheSearchRadiusAreLeftOut()
    {
        Host.PlaceBlock("game:scan-radius", 20, 16, 16);
        Host.PlaceBlock("game:scan-radius", 30, 16, 16);
        Host.PlaceBlock("game:scan-radius", 70, 16, 16);
        Search(SearchCategory.Block, "game:scan-radius");

        // From 32 on, a chunk counts when its middle is within the radius: (48, 16, 16) is, (80, 16, 16) is not.
        ModSystem.Config.MaxSearchRadius = 40;
        // Both kept blocks lie in chunk 0, while the block at X 70 lies in chunk 2.
        Assert.Equal([20, 30], Scan().SelectMany(g => g.Positions).Select(p => p.X).Order());

        // Under 32, each block is checked too: (30, 16, 16) is 14 away.
        ModSystem.Config.MaxSearchRadius = 10;
        Assert.Equal(20, Scan().SelectMany(g => g.Positions).Single().X);
    }

    [Fact]
    public void TouchingBlocksOfOneTypeFormOneGroup()
    {
        // Face and edge neighbours touch; (10, 12, 10) is two blocks away.
        Host.PlaceBlock("game:scan-touch", 10, 10, 10);
        Host.PlaceBlock("game:scan-touch", 11, 10, 10);
        // This block differs from (11, 10, 10) by one in both X and Y, so it is an edge neighbour
        // and joins the first two.
        Host.PlaceBlock("game:scan-touch", 12, 11, 10);
        Host.PlaceBlock("game:scan-touch", 10, 12, 10);
        Search(SearchCategory.Block, "game:scan-touch");

        var groups = Scan().OrderBy(g => g.Positions.Count).ToList();

        Assert.Equal([1, 3], groups.Select(g => g.Positions.Count));
        // The three X values 10, 11 and 12 put the centre at 11.
        Assert.Equal(11, groups[1].Center.X);
    }

    [Fact]
    public void TwoBlockTypesNeverShareAGroup()
    {
        Host.PlaceBlock("game:scan-type-a", 10, 10, 10);
        // The two blocks touch but differ in type.
        Host.PlaceBlock("game:scan-type-b", 11, 10, 10);
        Search(SearchCategory.Block, "game:scan-type-a", "game:scan-type-b");

        var groups = Scan();

        Assert.Equal(["game:scan-type-a", "game:scan-type-b"], groups.Select(g => g.Block.Code.ToString()).Order());
    }

    [Fact]
    public void ClutterSearchFindsItsTypeOnly()
    {
        Host.PlaceBlock("game:clutter", 10, 10, 10, """{ "type": "scanbarrel" }""");
        Host.PlaceBlock("game:clutter", 14, 10, 10, """{ "type": "scancrate" }""");
        // This matches the clutter block whose type attribute is scanbarrel, and skips the crate
        // at X 14.
        Search(SearchCategory.Block, "game:clutter-scanbarrel");

        Assert.Equal(10, Scan().SelectMany(g => g.Positions).Single().X);
    }
}
