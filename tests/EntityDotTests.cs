/*
 * Runs an entity search end to end. A wolf within the search radius gets one 2D dot in its own
 * colour, and the dot moves with it. A line joins the dot once entity lines are turned on, and the
 * frame empties after the wolf dies.
 */
using System.Linq;
using BlockOverlay.Models.Enums;
using Vintagestory.API.MathTools;
using Xunit;

namespace BlockOverlay.Tests;

public class EntityDotTests : HostTest
{
    [Fact]
    public void SearchedCreaturesInRangeGetADotThatFollowsThemUntilTheyDie()
    {
        Start("""{ "MaxSearchRadius": 20, "ScanDelay": 100 }""");
        Host.MovePlayer(16, 16, 40);
        var near = Host.SpawnEntity("game:dottest-wolf", 16, 16, 30, ColorUtil.ToRgba(255, 32, 192, 64));
        // At Z 5 this wolf is 35 from the player, beyond the radius of 20, so it gets no dot.
        Host.SpawnEntity("game:dottest-wolf", 16, 16, 5);
        Search(SearchCategory.Entity, "game:dottest-wolf", "game:player");

        Host.PressKey("]");
        RunUntil(() => Host.LastFrame.Any(c => c.Kind == "2d"));

        var dot = Assert.Single(Host.LastFrame);
        Assert.Contains($"dot-{near.EntityId}-", dot.What);
        // The wolf's ARGB int arrives as RGBA doubles with alpha 1.
        Assert.Equal([32 / 255.0, 192 / 255.0, 64 / 255.0, 1], dot.Color);

        near.Pos.X += 2;
        Host.Run(0);
        Assert.True(Host.LastFrame.Single().X > dot.X);

        ModSystem.Config.ShouldShowEntityLines = true;
        Host.Run(0);
        Assert.Equal(["line", "2d"], Host.LastFrame.Select(c => c.Kind));

        near.Alive = false;
        RunUntil(() => Host.LastFrame.Count == 0);
    }
}
