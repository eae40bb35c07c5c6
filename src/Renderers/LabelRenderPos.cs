/*
 * A plain value holding a vertical position Y and a FullSize flag, with no logic.
 */
namespace BlockOverlay.Renderers;

public struct LabelRenderPos
{
    public bool FullSize;
    public float Y;
}
