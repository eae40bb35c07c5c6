/*
 * Holds a Guid, a name and a sequence of CodeSearchGroup values; ModSearchGroupStorage keeps a
 * list of these.
 */
using BlockOverlay.Models.Enums;
using System;
using System.Collections.Generic;

namespace BlockOverlay.Models;
class SavedSearchGroup {
  public Guid Id { get; set; }
  public string Name { get; set; }
  public IEnumerable<CodeSearchGroup> Groups { get; set; }
}
