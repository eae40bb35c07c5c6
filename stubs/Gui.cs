// Stand-in for the game's client API (dialogs and their elements), written to build and run the mod here. A
// composer keeps its elements in order with their keys and handlers and draws nothing; bounds hold the values they
// are given and compute no layout.
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;

namespace Vintagestory.API.Client;

public enum EnumDialogArea
{
    None,
    LeftTop,
    CenterMiddle
}

public enum ElementSizing
{
    Fixed,
    FitToChildren
}

public enum EnumButtonStyle
{
    Normal,
    Small
}

public delegate void SelectionChangedDelegate(string code, bool selected);

/// <summary>
/// The game's MouseEvent carries the pointer position and button; this stub has no members at all.
/// </summary>
public class MouseEvent
{
}

public static class GuiStyle
{
    public static double SmallFontSize = 14;
    public static double ElementToDialogPadding = 20;
    public static double HalfPadding = 5;
    public static double DialogToScreenPadding = 10;
}

public class CairoFont
{
    public string Fontname = "sans-serif";

    public static CairoFont WhiteDetailText() => new();

    public static CairoFont WhiteSmallText() => new();

    public static CairoFont TextInput() => new();

    public CairoFont WithFont(string fontname)
    {
        Fontname = fontname;
        return this;
    }
}

public class ElementBounds
{
    public double fixedX;
    public double fixedY;
    public double fixedWidth;
    public double fixedHeight;
    public double fixedPadding;
    public double fixedAlignmentOffsetX;
    public double fixedAlignmentOffsetY;
    public EnumDialogArea Alignment;
    public ElementSizing BothSizing { get; set; }

    public static ElementBounds Fill => new();

    public static ElementBounds Fixed(double x, double y, double width, double height) => Fixed(EnumDialogArea.None, x, y, width, height);

    public static ElementBounds Fixed(EnumDialogArea alignment, double x, double y, double width, double height) =>
        new() { Alignment = alignment, fixedX = x, fixedY = y, fixedWidth = width, fixedHeight = height };

    public ElementBounds CopyOnlySize() => Fixed(0, 0, fixedWidth, fixedHeight);

    public ElementBounds BelowCopy(double fixedDeltaX = 0, double fixedDeltaY = 0) =>
        Fixed(Alignment, fixedX + fixedDeltaX, fixedY + fixedHeight + fixedDeltaY, fixedWidth, fixedHeight);

    public ElementBounds RightCopy(double fixedDeltaX = 0, double fixedDeltaY = 0) =>
        Fixed(Alignment, fixedX + fixedWidth + fixedDeltaX, fixedY + fixedDeltaY, fixedWidth, fixedHeight);

    public ElementBounds WithAlignment(EnumDialogArea alignment) => With(() => Alignment = alignment);

    public ElementBounds WithFixedAlignmentOffset(double x, double y) => With(() => (fixedAlignmentOffsetX, fixedAlignmentOffsetY) = (x, y));

    public ElementBounds WithFixedOffset(double x, double y) => With(() => (fixedX, fixedY) = (fixedX + x, fixedY + y));

    public ElementBounds WithFixedSize(double width, double height) => With(() => (fixedWidth, fixedHeight) = (width, height));

    public ElementBounds WithFixedWidth(double width) => With(() => fixedWidth = width);

    public ElementBounds WithFixedHeight(double height) => With(() => fixedHeight = height);

    public ElementBounds WithFixedPadding(double padding) => With(() => fixedPadding = padding);

    public void CalcWorldBounds()
    {
    }

    private ElementBounds With(Action change)
    {
        change();
        return this;
    }
}

public static class ElementStdBounds
{
    public static ElementBounds AutosizedMainDialog =>
        new() { Alignment = EnumDialogArea.CenterMiddle, BothSizing = ElementSizing.FitToChildren };
}

public abstract class GuiElement
{
    public string Key;

    /// <summary>
    /// One line for the host: the element's kind, key, text, value and state.
    /// </summary>
    public abstract override string ToString();
}

public class GuiElementStaticText : GuiElement
{
    public string Text;

    public override string ToString() => $"text{(Key == null ? "" : " " + Key)}: {Text}";
}

public class GuiElementDynamicText : GuiElementStaticText
{
    public void SetNewText(string text) => Text = text;
}

public class GuiElementTextButton : GuiElement
{
    public string Text;
    public ActionConsumable OnClick;
    public bool Enabled = true;

    public override string ToString() => $"button{(Key == null ? "" : " " + Key)}: [{Text}]{(Enabled ? "" : " (disabled)")}";
}

public class GuiElementTextInput : GuiElement
{
    public Action<string> OnTextChanged;
    public string Value = "";
    public bool Enabled = true;
    public bool HasFocus;
    public int TabIndex;

    /// <summary>
    /// Calls the handler with the new value, as typing does.
    /// </summary>
    public void SetValue(string text)
    {
        Value = text;
        OnTextChanged?.Invoke(text);
    }

    public override string ToString() => $"input {Key}: \"{Value}\"{(Enabled ? "" : " (disabled)")}{(HasFocus ? " (focused)" : "")}";
}

public class GuiElementListMenu
{
    public string[] Values = [];
    public string[] Names = [];
}

public class GuiElementDropDown : GuiElement
{
    public GuiElementListMenu listMenu = new();
    public SelectionChangedDelegate OnSelectionChanged;
    public int[] SelectedIndices = [0];

    public void SetList(string[] values, string[] names)
    {
        listMenu.Values = values;
        listMenu.Names = names;
    }

    /// <summary>
    /// Selects without calling the handler; only a pick by the user calls it.
    /// </summary>
    public void SetSelectedIndex(int selectedIndex) => SelectedIndices = [selectedIndex];

    public override string ToString() =>
        $"dropdown {Key}: " + string.Join(" | ", listMenu.Names.Select((name, i) => SelectedIndices.Contains(i) ? $"*{name}*" : name));
}

public class GuiElementScrollbar : GuiElement
{
    public Action<float> OnNewScrollbarValue;
    public float VisibleHeight;
    public float TotalHeight;

    public void SetHeights(float visibleHeight, float totalHeight) => (VisibleHeight, TotalHeight) = (visibleHeight, totalHeight);

    public override string ToString() => $"scrollbar {Key}: {VisibleHeight} of {TotalHeight}";
}

public class GuiComposer
{
    public readonly string DialogName;
    public readonly List<GuiElement> Elements = [];

    public GuiComposer(string dialogName)
    {
        DialogName = dialogName;
    }

    public GuiComposer Compose() => this;

    public GuiComposer BeginChildElements(ElementBounds bounds) => this;

    public GuiComposer EndChildElements() => this;

    public GuiComposer BeginClip(ElementBounds bounds) => this;

    public GuiComposer EndClip() => this;

    public GuiComposer AddShadedDialogBG(ElementBounds bounds) => this;

    public GuiComposer AddDialogTitleBar(string text, Action onClose) => Add(new GuiElementStaticText { Text = text }, "title");

    public GuiComposer AddStaticText(string text, CairoFont font, ElementBounds bounds, string key = null) =>
        Add(new GuiElementStaticText { Text = text }, key);

    public GuiComposer AddDynamicText(string text, CairoFont font, ElementBounds bounds, string key = null) =>
        Add(new GuiElementDynamicText { Text = text }, key);

    public GuiComposer AddTextInput(ElementBounds bounds, Action<string> onTextChanged, CairoFont font = null, string key = null) =>
        Add(new GuiElementTextInput { OnTextChanged = onTextChanged, TabIndex = Elements.OfType<GuiElementTextInput>().Count() }, key);

    public GuiComposer AddSmallButton(string text, ActionConsumable onClick, ElementBounds bounds, EnumButtonStyle style = EnumButtonStyle.Normal, string key = null) =>
        Add(new GuiElementTextButton { Text = text, OnClick = onClick }, key);

    public GuiComposer AddDropDown(string[] values, string[] names, int selectedIndex, SelectionChangedDelegate onSelectionChanged, ElementBounds bounds, CairoFont font, string key = null) =>
        Add(new GuiElementDropDown { listMenu = { Values = values, Names = names }, SelectedIndices = [selectedIndex], OnSelectionChanged = onSelectionChanged }, key);

    public GuiComposer AddVerticalScrollbar(Action<float> onNewScrollbarValue, ElementBounds bounds, string key = null) =>
        Add(new GuiElementScrollbar { OnNewScrollbarValue = onNewScrollbarValue }, key);

    public GuiElementDynamicText GetDynamicText(string key) => Get<GuiElementDynamicText>(key);

    public GuiElementTextInput GetTextInput(string key) => Get<GuiElementTextInput>(key);

    public GuiElementDropDown GetDropDown(string key) => Get<GuiElementDropDown>(key);

    public GuiElementTextButton GetButton(string key) => Get<GuiElementTextButton>(key);

    public GuiElementScrollbar GetScrollbar(string key) => Get<GuiElementScrollbar>(key);

    public void FocusElement(int tabIndex)
    {
        foreach (var input in Elements.OfType<GuiElementTextInput>())
        {
            input.HasFocus = input.TabIndex == tabIndex;
        }
    }

    private GuiComposer Add(GuiElement element, string key)
    {
        element.Key = key;
        Elements.Add(element);
        return this;
    }

    private T Get<T>(string key) where T : GuiElement => Elements.OfType<T>().FirstOrDefault(e => e.Key == key);
}

/// <summary>
/// TryOpen adds the dialog to the open dialogs and calls OnGuiOpened; TryClose removes it and calls OnGuiClosed.
/// </summary>
public abstract class GuiDialog : IDisposable
{
    protected ICoreClientAPI capi;
    public bool ignoreNextKeyPress;
    private bool _opened;

    protected GuiDialog(ICoreClientAPI capi)
    {
        this.capi = capi;
    }

    public GuiComposer SingleComposer { get; set; }
    public abstract string ToggleKeyCombinationCode { get; }
    public virtual double DrawOrder => 0.1;
    public virtual float ZSize => 150;
    public virtual bool UnregisterOnClose => false;
    public virtual bool Focusable => true;

    public virtual bool IsOpened() => _opened;

    public virtual bool TryOpen()
    {
        if (_opened)
        {
            return false;
        }

        _opened = true;
        capi.Gui.OpenedGuis.Add(this);
        OnGuiOpened();
        return true;
    }

    public virtual bool TryClose()
    {
        if (!_opened)
        {
            return false;
        }

        _opened = false;
        capi.Gui.OpenedGuis.Remove(this);
        OnGuiClosed();
        return true;
    }

    public virtual void OnGuiOpened()
    {
    }

    public virtual void OnGuiClosed()
    {
    }

    public virtual bool OnEscapePressed() => TryClose();

    /// <summary>
    /// Empty here, so the dialog never gains focus and OnFocusChanged is never called from it; in
    /// the game, Focus gives the dialog keyboard focus.
    /// </summary>
    public virtual void Focus()
    {
    }

    public virtual bool ShouldReceiveKeyboardEvents() => true;

    protected virtual void OnFocusChanged(bool on)
    {
    }

    public virtual void OnMouseDown(MouseEvent args)
    {
    }

    public virtual bool ShouldReceiveMouseEvents() => true;

    public void ClearComposers() => SingleComposer = null;

    public virtual void Dispose()
    {
    }
}

public abstract class HudElement : GuiDialog
{
    protected HudElement(ICoreClientAPI capi) : base(capi)
    {
    }
}
