/*
 * Tells whether a search targets blocks or entities.
 */
namespace BlockOverlay.Models.Enums;

internal enum SearchCategory
{
    Block,
    Entity
}
