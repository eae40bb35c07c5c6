/*
 * Names the steps of a scan: idle, chunk scanning, grouping and mesh building.
 */
namespace BlockOverlay.Models.Enums;

internal enum ScanStep
{
    Idle,
    ScanChunks,
    BuildGroups,
    GenerateMesh
}
