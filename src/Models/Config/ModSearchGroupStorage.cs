using System.Collections.Generic;

namespace BlockOverlay.Models.Config;

/// <summary>
/// The on-disk stored of saved groups
/// </summary>
class ModSearchGroupStorage {
  /// <summary>
  /// The running list of saved groups
  /// </summary>
  public IList<SavedSearchGroup> SavedGroups { get; set; } = new List<SavedSearchGroup>();
}
