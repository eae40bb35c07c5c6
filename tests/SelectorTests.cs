/*
 * Drives the block selector through typed searches and clicks. Results are listed by translated
 * name, code or clutter type. Clicked results join the active search list, and a result whose
 * codes overlap a group already there merges into it. Remove buttons take a group off again, and
 * Scan hands over to the overlay. Each test starts with three placed blocks, a spawned wolf and
 * the selector open.
 */
using System.Linq;
using BlockOverlay.Gui;
using Vintagestory.API.Config;
using Xunit;

namespace BlockOverlay.Tests;

/// <summary>
/// The block selector, opened with ctrl+] and driven as a user would.
/// </summary>
public class SelectorTests : HostTest
{
    public SelectorTests()
    {
        Start();
        Host.PlaceBlock("game:ore-poor-seltest-granite", 10, 10, 10);
        Host.PlaceBlock("game:ore-rich-seltest-granite", 12, 10, 10);
        Host.PlaceBlock("game:clutter", 14, 10, 10, """{ "type": "selbarrel" }""");
        Host.SpawnEntity("game:seltest-wolf", 5, 5, 5);
        Assert.True(Host.PressKey("ctrl+]"));
    }

    [Fact]
    public void SearchListsGroupsByNameCodeAndClutterType()
    {
        // Names come from the language table, read when the first search builds the cache. Variants that translate
        // to the same name are one group.
        Lang.Load("game", """{ "block-ore-*-seltest-granite": "Seltest ore" }""");
        // Matching ignores case, since the upper-case query finds the name "Seltest ore".
        Host.Type("searchInput", "SELTEST ORE");
        Assert.Contains("Seltest ore", Buttons);
        Host.Type("searchInput", "seltest-wolf");
        // Creatures are listed under item-creature codes.
        Assert.Contains("game:item-creature-seltest-wolf", Buttons);
        Host.Type("searchInput", "selbarrel");
        Assert.Contains("game:block-clutter-selbarrel", Buttons);
        Host.Click("game:block-clutter-selbarrel");
        Host.Type("searchInput", "ore-rich-seltest");
        // The name stands for both ore variants, so clicking it adds one group holding both codes.
        Host.Click("Seltest ore");
        Assert.Equal(["game:clutter-selbarrel", "game:ore-poor-seltest-granite,game:ore-rich-seltest-granite"],
                     ModSystem.SearchGroups.Select(g => string.Join(",", g.Codes.Order())));

        Host.Type("searchInput", "s");
        // A one-letter query lists no results, only the remove buttons and the fixed buttons.
        Assert.Equal(["Remove game:block-clutter-selbarrel", "Remove Seltest ore", "Scan", "Saved groups", "Save to group"], Buttons);

        // A domain search gives one group per code, named by the code.
        Host.Type("searchInput", "game:ore-");
        Assert.Contains("game:ore-poor-seltest-granite", Buttons);
        Assert.Contains("game:ore-rich-seltest-granite", Buttons);
    }

    [Fact]
    public void ClickedResultsAreAddedMergedAndRemoved()
    {
        Host.Type("searchInput", "game:ore-*-seltest-granite");
        Assert.True(Host.Click("game:ore-*-seltest-granite"));
        Host.PlaceBlock("game:ore-medium-seltest-granite", 16, 10, 10);
        // Emptying the box first makes the next typing a fresh search that also finds the newly
        // placed variant.
        Host.Type("searchInput", "");
        Host.Type("searchInput", "game:ore-*-seltest-granite");
        Host.Click("game:ore-*-seltest-granite");

        var group = Assert.Single(ModSystem.SearchGroups);
        // The second click merged the new code into the existing group instead of adding a second
        // group.
        Assert.Equal(3, group.Codes.Count());

        Assert.True(Host.Click("Remove game:ore-*-seltest-granite"));
        Assert.Empty(ModSystem.SearchGroups);
        Assert.DoesNotContain("Remove game:ore-*-seltest-granite", Buttons);
    }

    [Fact]
    public void ScanClosesTheSelectorAndOpensTheOverlay()
    {
        // The search box has focus as soon as the selector opens.
        Assert.True(Host.Elements.OfType<Vintagestory.API.Client.GuiElementTextInput>().Single().HasFocus);

        Host.Click("Scan");

        Assert.IsType<GuiBlockOverlay>(Assert.Single(Host.Api.OpenedGuis));
    }
}
