/*
 * Keeps a search dialog and the mod system's list of active search groups in step. Typing filters
 * the owned target cache into _results. Clicking a result adds a copy of it to the mod system, and
 * clicking an active row removes that group; each change recomposes the whole dialog while it is
 * open. The scan button hands over to the mod system. The other two buttons drive the saved-groups
 * dialog, which this dialog creates, places beside itself, closes when it closes and disposes with
 * itself.
 */
using BlockOverlay.Models;
using BlockOverlay.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;

namespace BlockOverlay.Gui;

/// <summary>
/// Dialog that searches blocks and creatures by name or code, and keeps the active search list that the overlay
/// scans for. Its saved groups dialog opens beside it.
/// </summary>
internal class GuiBlockSelector : GuiDialog
{
    private readonly BlockOverlaySystem _modSystem;
    /// <summary>
    /// Owned by this dialog and disposed in Dispose, so its cached targets last as long as the
    /// dialog does.
    /// </summary>
    private readonly NamedTargetCache _targetCache = new();
    private readonly GuiSavedGroups _savedGroupsGui;

    private readonly string _composerKey = "gui_blockselector";
    private const int Width = 400;
    /// <summary>
    /// Visible height of each of the two scrolled lists; rows past it are reached with that list's
    /// scrollbar.
    /// </summary>
    private const int ListHeight = 200;
    /// <summary>
    /// The last text that OnSearchTextChanged acted on. It starts empty, so an empty input does
    /// nothing until the text first changes.
    /// </summary>
    private string _searchText = "";
    /// <summary>
    /// Kept across recomposes, because every rebuild draws the upper list from this field rather
    /// than searching again.
    /// </summary>
    private List<CodeSearchGroup> _results = [];

    public override string ToggleKeyCombinationCode => "blocksoverlayconfig";

    public GuiBlockSelector(ICoreClientAPI capi, BlockOverlaySystem modSystem) : base(capi)
    {
        _modSystem = modSystem;
        // Built once with a reference to this dialog and reused for every open and close.
        _savedGroupsGui = new GuiSavedGroups(capi, this);
    }

    /// <summary>
    /// Recomposed whenever the results or the active list change.
    /// </summary>
    private void ComposeGuis()
    {
        double padding = Constants.GuiPadding;
        double spacing = Constants.GuiElementSpacing;
        double textHeight = Constants.GuiLabelHeight;
        // The lists are narrower than Width by the scrollbar and its gap, so the scrollbar placed
        // to their right still ends within Width.
        int listWidth = Width - Constants.GuiScrollWidth - Constants.GuiScrollOffset;

        var dialogBounds = ElementStdBounds.AutosizedMainDialog
                                .WithAlignment(EnumDialogArea.LeftTop)
                                .WithFixedAlignmentOffset(GuiStyle.DialogToScreenPadding, 0);
        var bgBounds = ElementBounds.Fill.WithFixedPadding(padding);
        bgBounds.BothSizing = ElementSizing.FitToChildren;

        // Each later bounds is copied from the one above it, so the label, input, two lists and
        // button row stack in this order.
        var searchLabelBounds = ElementBounds.Fixed(0, 20 + spacing, Width, textHeight);
        var searchBounds = searchLabelBounds.BelowCopy(0, Constants.GuiLabelSpacing)
                                            .WithFixedHeight(Constants.GuiInputHeight);
        var resultsLabelBounds = searchBounds.BelowCopy(0, spacing).WithFixedHeight(textHeight);
        var resultsBounds = resultsLabelBounds.BelowCopy(0, Constants.GuiLabelSpacing)
                                              .WithFixedSize(listWidth, ListHeight);
        var activeLabelBounds = resultsBounds.BelowCopy(0, spacing).WithFixedSize(Width, textHeight);
        var activeBounds = activeLabelBounds.BelowCopy(0, Constants.GuiLabelSpacing)
                                            .WithFixedSize(listWidth, ListHeight);
        // Three buttons share one row with two gaps between them. With Width 400 and a spacing s,
        // each is (400 - 2s) / 3 wide, so the row spans exactly 400.
        var scanBtnBounds = activeBounds.BelowCopy(0, spacing + padding)
                                        .WithFixedSize((Width - 2 * spacing) / 3, Constants.GuiInputHeight);
        var savedGroupsBtnBounds = scanBtnBounds.RightCopy(spacing);
        var saveToGroupBtnBounds = savedGroupsBtnBounds.RightCopy(spacing);

        var font = CairoFont.WhiteSmallText();

        // Clears first because the dialog is recomposed on every change, so composers do not pile up.
        ClearComposers();

        var composer = capi.Gui
                           .CreateCompo(_composerKey, dialogBounds)
                           .AddShadedDialogBG(bgBounds)
                           .AddDialogTitleBar(LangUtils.Get("selector-dialog-title"), () => TryClose())
                           .BeginChildElements(bgBounds)
                           .AddStaticText(LangUtils.Get("label-search"), font, searchLabelBounds)
                           .AddTextInput(searchBounds, OnSearchTextChanged, CairoFont.TextInput(), "searchInput")
                           .AddStaticText(LangUtils.Get("label-search-results"), font, resultsLabelBounds);
        // The returned content height is kept for the scrollbar, which can only be set up once the
        // composer exists.
        var resultsHeight = AddList(composer, resultsBounds, _results, group => group.Name, AddResult, "resultsScrollbar");
        composer.AddStaticText(LangUtils.Get("label-active-groups"), font, activeLabelBounds);
        var activeHeight = AddList(composer, activeBounds, _modSystem.SearchGroups,
                                   group => LangUtils.Get("label-remove-group", group.Name), RemoveActive, "activeScrollbar");

        SingleComposer = composer.AddSmallButton(LangUtils.Get("label-scan"), OnScan, scanBtnBounds, EnumButtonStyle.Small)
                                 .AddSmallButton(LangUtils.Get("label-saved-groups"), ToggleSavedGroups, savedGroupsBtnBounds,
                                                 EnumButtonStyle.Small)
                                 .AddSmallButton(LangUtils.Get("label-save-to-group"), SaveToGroup, saveToGroupBtnBounds,
                                                 EnumButtonStyle.Small)
                                 .EndChildElements()
                                 .Compose();

        // Visible height against full content height. With 10 rows the content is 10 row heights;
        // with fewer rows than fit in ListHeight there is nothing to scroll.
        SingleComposer.GetScrollbar("resultsScrollbar").SetHeights(ListHeight, (float)resultsHeight);
        SingleComposer.GetScrollbar("activeScrollbar").SetHeights(ListHeight, (float)activeHeight);

        // SetValue calls OnSearchTextChanged, which ignores an unchanged text.
        var searchInput = SingleComposer.GetTextInput("searchInput");
        // The rebuilt input starts empty, so the last search text is put back to keep what the
        // player typed.
        searchInput.SetValue(_searchText);
        if (_modSystem.Config.AutoFocusDialogs)
            SingleComposer.FocusElement(searchInput.TabIndex);
    }

    /// <summary>
    /// One button a row inside a clipped area that the scrollbar moves. Returns the height of all rows.
    /// </summary>
    private static double AddList<T>(GuiComposer composer, ElementBounds clipBounds, IEnumerable<T> items,
                                      Func<T, string> textOf, Action<T> onClick, string scrollbarKey)
    {
        // Enumerated once, so the content height and the buttons come from the same set of rows.
        var rows = items.ToList();
        double rowHeight = Constants.GuiInputHeight + Constants.GuiLabelSpacing;
        // One row height per item. For 3 items this is 3 × (input height + label spacing); with no
        // items it is 0.
        var contentBounds = ElementBounds.Fixed(0, 0, clipBounds.fixedWidth, rows.Count * rowHeight);
        var rowBounds = ElementBounds.Fixed(0, 0, clipBounds.fixedWidth, Constants.GuiInputHeight);
        var scrollbarBounds = clipBounds.RightCopy(Constants.GuiScrollOffset).WithFixedWidth(Constants.GuiScrollWidth);

        composer.BeginClip(clipBounds).BeginChildElements(contentBounds);
        foreach (var row in rows)
        {
            // Each button's lambda captures its own row, because the foreach variable is fresh on
            // each pass, so a click hands back the item shown on that button.
            composer.AddSmallButton(textOf(row), () =>
            {
                onClick(row);
                return true;
            }, rowBounds, EnumButtonStyle.Small);
            // Advancing by the label spacing below a row of input height matches the rowHeight
            // used for the content height.
            rowBounds = rowBounds.BelowCopy(0, Constants.GuiLabelSpacing);
        }

        composer.EndChildElements()
                .EndClip()
                .AddVerticalScrollbar(value =>
                {
                    // Moves the content up by the scroll amount inside the clip. CalcWorldBounds
                    // is needed so that the buttons' drawn positions follow the change.
                    contentBounds.fixedY = -value;
                    contentBounds.CalcWorldBounds();
                }, scrollbarBounds, scrollbarKey);
        return contentBounds.fixedHeight;
    }

    public override void OnGuiOpened()
    {
        // Composed before the base call, so the dialog already has its composer when it opens.
        ComposeGuis();
        base.OnGuiOpened();
    }

    public override void OnGuiClosed()
    {
        _savedGroupsGui.TryClose();
        base.OnGuiClosed();
    }

    /// <summary>
    /// Rebuilds the list of active search groups; GuiSavedGroups calls it after applying a saved group.
    /// </summary>
    public void UpdateActiveResultList()
    {
        // A closed dialog is not rebuilt here; OnGuiOpened composes it again anyway.
        if (IsOpened())
            ComposeGuis();
    }

    private void OnSearchTextChanged(string text)
    {
        // Breaks the loop in which ComposeGuis writes the text back into the new input, which
        // raises this handler again with the same text.
        if (text == _searchText)
            return;

        _searchText = text;
        // Materialised once, so later recomposes reuse these results without filtering again.
        _results = _targetCache.FilterBlocksBySearchText(capi, text).ToList();
        ComposeGuis();
    }

    private void AddResult(CodeSearchGroup group)
    {
        // A copy, so a later merge into the active group leaves the cached search result as it was.
        _modSystem.AddBlockSearchGroup(new CodeSearchGroup
        {
            Name = group.Name,
            SearchCategory = group.SearchCategory,
            Codes = group.Codes.ToList()
        });
        UpdateActiveResultList();
    }

    private void RemoveActive(CodeSearchGroup group)
    {
        // Removes the very instance shown in the active list, since the rows are built from
        // SearchGroups.
        _modSystem.RemoveBlockSearchGroup(group);
        UpdateActiveResultList();
    }

    private bool OnScan()
    {
        _modSystem.CloseBlockPickerDialogAndScan();
        return true;
    }

    private bool ToggleSavedGroups()
    {
        // A second press closes the dialog, so the button toggles it.
        if (_savedGroupsGui.IsOpened())
            return _savedGroupsGui.TryClose();

        // Beside the selector: its width with the padding on both sides, then one spacing.
        _savedGroupsGui.SetPosition((int)(Width + 2 * Constants.GuiPadding + Constants.GuiElementSpacing), 0);
        return _savedGroupsGui.TryOpen();
    }

    private bool SaveToGroup()
    {
        _savedGroupsGui.SaveFromSelectorGui();
        return true;
    }

    public override void Dispose()
    {
        // The owned cache and the saved-groups dialog are released before the base dialog.
        _targetCache.Dispose();
        _savedGroupsGui.Dispose();
        base.Dispose();
    }
}
