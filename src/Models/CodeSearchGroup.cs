using BlockOverlay.Models.Enums;
using System.Collections.Generic;

namespace BlockOverlay.Models;
/// <summary>
/// A named search: the block or entity codes that the overlay looks for under one name.
/// </summary>
class CodeSearchGroup {
  public string Name { get; set; }
  public SearchCategory SearchCategory { get; set; }
  public IEnumerable<string> Codes { get; set; }
}
