/*
 * Exercises the saved groups dialog as a user would, by typing and clicking. Each test starts with
 * two blocks placed, the selector open with game:savedtest-a in the active list, and the dialog
 * shown. The tests create, rename, apply, delete and persist saved groups.
 */
using System;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.Client;
using Xunit;

namespace BlockOverlay.Tests;

/// <summary>
/// The saved groups dialog, opened through the selector's button.
/// </summary>
public class SavedGroupsTests : HostTest
{
    /// <summary>
    /// xUnit builds a new instance for every Fact, so each test begins from this state with its own
    /// host.
    /// </summary>
    public SavedGroupsTests()
    {
        Start();
        Host.PlaceBlock("game:savedtest-a", 10, 10, 10);
        Host.PlaceBlock("game:savedtest-b", 12, 10, 10);
        Host.PressKey("ctrl+]");
        Add("game:savedtest-a");
        Host.Click("Saved groups");
    }

    private GuiElementDropDown DropDown => Host.Elements.OfType<GuiElementDropDown>().Single();

    private string[] GroupNames => DropDown.listMenu.Names;

    private void Add(string code)
    {
        // The result button is labelled with the code, so clicking it adds that code to the active
        // list.
        Host.Type("searchInput", code);
        Host.Click(code);
    }

    [Fact]
    public void NewGroupsHoldTheActiveListAndRenamesNeedAName()
    {
        Assert.Equal(["No saved groups"], GroupNames);
        // While only the placeholder entry is listed, Click reports false for Delete.
        Assert.False(Host.Click("Delete"));

        Host.Click("New");
        Assert.Equal(["Unnamed group 1"], GroupNames);
        Assert.Equal("game:savedtest-a", ModSystem.SavedSearchGroups.Single().Groups.Single().Name);

        Host.Type("nameInput", "Ores");
        Host.Click("Save");
        Host.Type("nameInput", "");
        // An empty name is refused, so the group keeps the name Ores.
        Host.Click("Save");
        Assert.Equal(["Ores"], GroupNames);

        // Save to group stores the active list into the selected group.
        Add("game:savedtest-b");
        Host.Click("Save to group");
        Assert.Equal(2, ModSystem.SavedSearchGroups.Single().Groups.Count());
    }

    [Fact]
    public void PickingAppliesAGroupAndDeleteSelectsTheOneAbove()
    {
        Host.Click("New");
        // The first New saved [savedtest-a]. After the swap to savedtest-b, the next two presses
        // save [savedtest-b] twice, giving three entries.
        Host.Click("Remove game:savedtest-a");
        Add("game:savedtest-b");
        Host.Click("New");
        Host.Click("New");
        Assert.Equal(3, GroupNames.Length);

        Assert.True(Host.Pick("savedGroupSelect", 0));
        Assert.Equal("game:savedtest-a", ModSystem.SearchGroups.Single().Name);
        Assert.Contains("Remove game:savedtest-a", Buttons);

        Host.Pick("savedGroupSelect", 2);
        // Deleting the entry at index 2 selects index 1 and applies it, so savedtest-b becomes the
        // active list.
        Host.Click("Delete");
        Assert.Equal(2, GroupNames.Length);
        Assert.Equal([1], DropDown.SelectedIndices);
        Assert.Equal("game:savedtest-b", ModSystem.SearchGroups.Single().Name);
    }

    [Fact]
    public void GroupsAreKeptAcrossRestarts()
    {
        Host.Click("New");
        Host.Type("nameInput", "Kept");
        Host.Click("Save");
        Host.LeaveWorld();

        // The new host reads the same data folder, so the stored group and the active list come
        // back.
        Host = new ClientHost(AppContext.BaseDirectory);

        Assert.Equal("Kept", ModSystem.SavedSearchGroups.Single().Name);
        Assert.Equal("game:savedtest-a", ModSystem.SearchGroups.Single().Name);
    }
}
