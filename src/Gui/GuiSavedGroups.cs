/*
 * Dialog for choosing, renaming, deleting and creating the saved search groups held by
 * BlockOverlaySystem. Each dropdown entry has a group Guid as its value and the group name as its
 * label. Picking an entry sets _currentGroup and the system's ActiveSearchGroupIndex. It then
 * copies that group's searches into the system's SearchGroups and asks the selector dialog to
 * refresh its results. Every change to the saved list or to a name is persisted through
 * SaveConfig. The layout is rebuilt on each open, and the selector dialog calls
 * SaveFromSelectorGui to store its current searches into the selected group.
 */
using BlockOverlay.Models;
using BlockOverlay.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using static System.Math;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.Common;

namespace BlockOverlay.Gui;

internal class GuiSavedGroups : GuiDialog
{
    private readonly BlockOverlaySystem _modSystem;
    private readonly GuiBlockSelector _selectorGui;

    private readonly string _composerKey = "gui_blocksavedgroups";
    private int _xOffset;
    private int _yOffset;
    /// <summary>
    /// Text typed into the rename box. It is written to the group only when the save button is
    /// pressed.
    /// </summary>
    private string _nameValue;
    /// <summary>
    /// The group currently shown in the dropdown, or null when no saved groups exist.
    /// TryGetSelectedGroup returns it when no id is given.
    /// </summary>
    private SavedSearchGroup _currentGroup;
    private GuiElementDropDown _groupSelect;
    private GuiElementTextInput _nameInput;
    private GuiElementTextButton _deleteBtn;

    public override bool Focusable => true;

    public GuiSavedGroups(ICoreClientAPI capi, GuiBlockSelector selectorGui) : base(capi)
    {
        _modSystem = capi.ModLoader.GetModSystem<BlockOverlaySystem>();
        _selectorGui = selectorGui;
        // Composed here so the element fields are set before any other method runs. OnGuiOpened
        // rebuilds the layout again on every open.
        ComposeGuis();
    }

    public void SetPosition(int xOffset, int yOffset)
    {
        // The offsets are read only by ComposeGuis, so a new position shows up on the next open,
        // which recomposes.
        _xOffset = xOffset;
        _yOffset = yOffset;
    }

    public override string ToggleKeyCombinationCode => "";

    private void ComposeGuis()
    {
        double padding = Constants.GuiPadding;
        double spacing = Constants.GuiElementSpacing;
        int width = 220;
        int deleteBtnSize = 60;
        int dropdownSpacing = Constants.GuiLabelSpacing;
        double textHeight = Constants.GuiLabelHeight;
        int dropdownHeight = Constants.GuiInputHeight;

        var dialogBounds = ElementStdBounds.AutosizedMainDialog
                                .WithAlignment(EnumDialogArea.LeftTop)
                                .WithFixedAlignmentOffset(
                                    GuiStyle.DialogToScreenPadding + _xOffset,
                                    _yOffset);
        var bgBounds = ElementBounds.Fill.WithFixedPadding(padding);
        bgBounds.BothSizing = ElementSizing.FitToChildren;

        // The first row starts 20 + spacing down from the top of the content area, and each later
        // row is placed below the one before it.
        var groupSelectLabelBounds = ElementBounds.Fixed(0, 20 + spacing, width, textHeight);
        var groupSelectBounds = groupSelectLabelBounds.BelowCopy(0, dropdownSpacing)
                                                      .WithFixedHeight(dropdownHeight);
        var groupRenameLabelBounds = groupSelectBounds.BelowCopy(0, spacing).WithFixedHeight(textHeight);
        var groupNameBounds = groupRenameLabelBounds.BelowCopy(0, dropdownSpacing)
                                                    .WithFixedHeight(dropdownHeight)
                                                    .WithFixedWidth(width - deleteBtnSize);
        // The rename input is 160 wide (220 - 60). The save button sits spacing to its right and
        // is 60 - spacing wide, so both end at x = 220, like the full-width rows.
        var saveNameBtnBounds = groupNameBounds.RightCopy(spacing)
                                               .WithFixedWidth(deleteBtnSize - spacing);
        var deleteBtnBounds = groupNameBounds.BelowCopy(0, spacing + padding)
                                             .WithFixedWidth(width);
        var newBtnBounds = deleteBtnBounds.BelowCopy(0, spacing);

        var dropdownSelectedFont = CairoFont.WhiteSmallText();
        var dropdownEditFont = CairoFont.TextInput();

        // Drops the previous composer before building a new one, because this runs in the
        // constructor and again on every open.
        ClearComposers();

        // The dropdown starts with one empty entry, and UpdateGroupsDropdown fills in the real
        // list. The delete button gets a key so it can be disabled later.
        SingleComposer = capi.Gui
                             .CreateCompo(_composerKey, dialogBounds)
                             .AddShadedDialogBG(bgBounds)
                             .AddDialogTitleBar(LangUtils.Get("savedgroups-dialog-title"),
                                                () => TryClose())
                             .BeginChildElements(bgBounds)
                             .AddStaticText(LangUtils.Get("label-select-group"),
                                            dropdownSelectedFont,
                                            groupSelectLabelBounds)
                             .AddDropDown(new[] { "" },
                                          new[] { "" },
                                          0,
                                          OnSavedGroupChanged,
                                          groupSelectBounds,
                                          dropdownEditFont,
                                          "savedGroupSelect")
                             .AddStaticText(LangUtils.Get("label-rename-group"),
                                            dropdownSelectedFont,
                                            groupRenameLabelBounds)
                             .AddTextInput(groupNameBounds,
                                           HandleRename,
                                           dropdownEditFont,
                                           "nameInput")
                             .AddSmallButton(LangUtils.Get("label-save-group"),
                                             SaveName,
                                             saveNameBtnBounds,
                                             EnumButtonStyle.Small)
                             .AddSmallButton(LangUtils.Get("label-delete-group"),
                                             DeleteSavedGroup,
                                             deleteBtnBounds,
                                             EnumButtonStyle.Small,
                                             "deleteBtn")
                             .AddSmallButton(LangUtils.Get("label-new-group"),
                                             OnNewSavedGroup,
                                             newBtnBounds,
                                             EnumButtonStyle.Small)
                             .EndChildElements()
                             .Compose();

        // Fetched by key after Compose. They must be fetched again on every rebuild, because the
        // old elements belong to the discarded composer.
        _groupSelect = SingleComposer.GetDropDown("savedGroupSelect");
        _nameInput = SingleComposer.GetTextInput("nameInput");
        _deleteBtn = SingleComposer.GetButton("deleteBtn");
    }

    public override void OnGuiOpened()
    {
        base.OnGuiOpened();
        // Rebuilds so offsets from SetPosition take effect, then fills the list and selects the
        // group the system remembers as active.
        ComposeGuis();
        UpdateGroupsDropdown(_modSystem.ActiveSearchGroupIndex);
    }

    private void HandleRename(string name)
    {
        // Only buffers the typed text. SaveName is what writes it to the group.
        _nameValue = name;
    }

    private bool IsValidActiveIndex(int index)
    {
        // Checks against the dropdown's entries, which line up with SavedSearchGroups after
        // SetDropdownNamesFromGroups. With three groups, 0 to 2 pass and -1 or 3 fail. With no
        // groups, the single placeholder entry lets 0 pass.
        return index > -1 && index < _groupSelect.listMenu.Values.Length;
    }

    private bool SaveName()
    {
        // Renames first so the rebuilt list shows the new name, then selects the active entry
        // again on the rebuilt list.
        SaveGroupNameIfChanged();
        SetDropdownNamesFromGroups();
        if (IsValidActiveIndex(_modSystem.ActiveSearchGroupIndex))
            _groupSelect.SetSelectedIndex(_modSystem.ActiveSearchGroupIndex);
        return true;
    }

    private void UpdateGroupsDropdown(int activeIndex = 0)
    {
        // With no groups, one placeholder entry is shown, and OnSavedGroupChanged ignores it
        // because its value is not a Guid. Rename and delete are disabled and the buffered name is
        // cleared.
        if (_modSystem.SavedSearchGroups.Any() is false)
        {
            _groupSelect.SetList([""], [LangUtils.Get("label-empty-group-list")]);
            _groupSelect.SetSelectedIndex(0);
            _currentGroup = null;
            _nameInput.Enabled = false;
            _deleteBtn.Enabled = false;
            HandleRename("");
            _nameInput.SetValue("");
            _modSystem.ActiveSearchGroupIndex = activeIndex;
            return;
        }

        SetDropdownNamesFromGroups();
        // An out-of-range index such as -1 still rebuilds the names, but it leaves the selection,
        // _currentGroup and the name box as they were. The index is stored in either case.
        if (IsValidActiveIndex(activeIndex))
        {
            _groupSelect.SetSelectedIndex(activeIndex);
            _currentGroup = _modSystem.SavedSearchGroups.ElementAt(activeIndex);
            _nameInput.Enabled = true;
            _deleteBtn.Enabled = true;
            HandleRename(_currentGroup.Name);
            _nameInput.SetValue(_currentGroup.Name);
        }

        _modSystem.ActiveSearchGroupIndex = activeIndex;
    }

    private void SetDropdownNamesFromGroups()
    {
        // Values are Guid strings so OnSavedGroupChanged can parse the chosen entry back to its
        // group. Labels are the names, in the same order as SavedSearchGroups.
        var ids = _modSystem.SavedSearchGroups.Select(g => g.Id.ToString()).ToArray();
        var names = _modSystem.SavedSearchGroups.Select(g => g.Name).ToArray();
        _groupSelect.SetList(ids, names);
    }

    private void OnSavedGroupChanged(string code, bool selected)
    {
        // Ignores the empty-list placeholder, whose value does not parse as a Guid.
        if (!Guid.TryParse(code, out var selectedGroupId))
            return;

        if (TryGetSelectedGroup(out var savedGroup, fromCode: selectedGroupId))
        {
            _currentGroup = savedGroup;
            _nameInput.SetValue(savedGroup.Name);
            _nameValue = savedGroup.Name;

            _modSystem.ActiveSearchGroupIndex = _modSystem.SavedSearchGroups.IndexOf(savedGroup);
        }

        // Runs even when no group matched the id. In that case the previous _currentGroup is
        // applied again.
        ApplyGroupToSelectorGui();
    }

    private bool ApplyGroupToSelectorGui()
    {
        if (TryGetSelectedGroup(out var savedGroup) is false)
            return false;

        // ToList gives the system its own list, so adding or removing searches leaves the saved
        // group's list unchanged. The entries themselves are still the same objects.
        _modSystem.SearchGroups = savedGroup.Groups.ToList();
        _selectorGui.UpdateActiveResultList();
        return true;
    }

    public void SaveFromSelectorGui()
    {
        // Refreshes first so _currentGroup matches ActiveSearchGroupIndex before its searches are
        // overwritten.
        UpdateGroupsDropdown(_modSystem.ActiveSearchGroupIndex);

        // If no group is selected, as happens when none exist, a new group is created from the
        // current searches instead.
        if (TryGetSelectedGroup(out var savedGroup))
        {
            savedGroup.Groups = _modSystem.SearchGroups.Copy(0, _modSystem.SearchGroups.Count);
            _modSystem.SaveConfig();
        }
        else
            OnNewSavedGroup();
    }

    private bool DeleteSavedGroup()
    {
        if (TryGetSelectedGroup(out var savedGroup) is false)
            return false;

        // Selects the entry before the deleted one, clamped at 0: deleting index 2 selects 1, and
        // deleting index 0 selects the group that moves into index 0. The index is read before
        // Remove, while the dropdown still lists the deleted group.
        var nextGroupIndex = Max(_groupSelect.SelectedIndices[0] - 1, 0);

        _modSystem.SavedSearchGroups.Remove(savedGroup);
        _modSystem.SaveConfig();

        UpdateGroupsDropdown(nextGroupIndex);
        // If the delete emptied the list, _currentGroup is now null and normally no group is
        // found. SearchGroups then keeps the deleted group's searches.
        ApplyGroupToSelectorGui();

        return true;
    }

    private bool OnNewSavedGroup()
    {
        // The new group copies the current searches, so it does not need to be applied to the
        // selector dialog.
        var group = NewGroup();
        _modSystem.SavedSearchGroups.Add(group);
        _modSystem.SaveConfig();

        // Add appends, so this is normally the last index.
        var newIndex = _modSystem.SavedSearchGroups.IndexOf(group);
        UpdateGroupsDropdown(newIndex);

        return true;
    }

    private SavedSearchGroup NewGroup()
    {
        // Counts names that start with the prefix rather than reading their numbers. With two such
        // groups, the new one is named "Unnamed group 3".
        var unnamedCount = _modSystem.SavedSearchGroups.Where(g => g.Name.StartsWith("Unnamed group")).Count();

        return new()
        {
            Id = Guid.NewGuid(),
            Name = $"Unnamed group {unnamedCount + 1}",
            Groups = _modSystem.SearchGroups.Copy(0, _modSystem.SearchGroups.Count)
        };
    }

    private void SaveGroupNameIfChanged()
    {
        // Saves only when a group is selected and the name is non-empty and different. Clearing
        // the box and pressing save keeps the old name.
        if (_currentGroup is not null
            && !string.IsNullOrEmpty(_nameValue)
            && _currentGroup.Name.Equals(_nameValue) is false)
        {
            _currentGroup.Name = _nameValue;
            _modSystem.SaveConfig();
        }
    }

    /// <summary>
    /// With the default id, returns the current group if one is set. Otherwise it looks up the id
    /// in SavedSearchGroups and returns false when nothing matches.
    /// </summary>
    private bool TryGetSelectedGroup(out SavedSearchGroup selectedGroup, Guid fromCode = default)
    {
        selectedGroup = null;

        if (fromCode == default && _currentGroup is not null)
        {
            selectedGroup = _currentGroup;
            return true;
        }

        var group = _modSystem.SavedSearchGroups.FirstOrDefault(g => g.Id.Equals(fromCode));
        if (group is null)
            return false;

        selectedGroup = group;
        return true;
    }
}
