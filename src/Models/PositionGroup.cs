using BlockOverlay.Models.Enums;
using System;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace BlockOverlay.Models;

/// <summary>
/// An struct that stores information about a group of positions that are similar
/// </summary>
/// <remarks>
/// Once you have stopped using the group (i.e. it has been added to a WireframeRenderer
/// or EntityDotRenderer, you should not call any modifying methods on it
/// (CalculateCenter is the exception)
/// </remarks>
internal struct PositionGroup {
  /// <summary>
  /// SearchCategory decides which of Block and Entity may be read; the getter of the other one
  /// throws.
  /// </summary>
  public SearchCategory SearchCategory { get; set; }
  public string Name { get; set; }

  /// <summary>
  /// The block positions of this group
  /// </summary>
  public HashSet<FastVec3i> Positions { get; set; }

  private Block _block;

  /// <summary>
  /// The block form of trees, i.e 4x OakLeaves[lushness=5, normal]
  /// </summary>
  public Block Block {
    get {
      if (SearchCategory == SearchCategory.Entity) {
        throw new InvalidOperationException();
      }
      return _block;
    }
    set {
      _block = value;
    }
  }

  private Entity _entity;

  /// <summary>
  /// The entity form of creatures, i.e trader
  /// </summary>
  public Entity Entity {
    get {
      if (SearchCategory == SearchCategory.Block) {
        throw new InvalidOperationException();
      }
      return _entity;
    }
    set {
      _entity = value;
    }
  }

  /// <summary>
  /// Stays null until CalculateCenter runs, and only block groups use it.
  /// </summary>
  private FastVec3d? _center;

  /// <summary>
  /// The center of the bounding box of this group
  /// This is the average of the min positions and max positions
  /// </summary>
  public FastVec3d Center {
    get {
      switch (SearchCategory) {
        case SearchCategory.Block:
          if (_center == null) {
            throw new InvalidOperationException("Need to call CalculateCenter");
          }
          return _center.GetValueOrDefault();
        // Any category other than Block reads the live entity position on every get, so _entity
        // must be set first.
        default: return new FastVec3d(_entity.Pos.X, _entity.Pos.Y, _entity.Pos.Z);
      }
    }
  }

  /// <summary>
  /// RGBA values from [0, 1]
  /// </summary>
  public double[] ColorRGBA { get; set; }

  /// <summary>
  /// Adds a single position to this group
  /// </summary>
  /// <param name="pos"></param>
  /// <exception cref="InvalidOperationException"></exception>
  public readonly void AddPosition(FastVec3i pos) {
    // Readonly because it only changes the shared HashSet, so every copy of this struct sees the
    // added position.
    if (SearchCategory == SearchCategory.Entity) {
      throw new InvalidOperationException("Cannot add positions to an entity group");
    }
    Positions.Add(pos);
  }

  /// <summary>
  /// Calculates the center position (see: <see cref="Center" />)
  /// </summary>
  public void CalculateCenter() {
    // This writes to the struct itself, so calling it on a copy, such as a foreach variable,
    // leaves the original without a center.
    if (SearchCategory == SearchCategory.Entity) {
      throw new InvalidOperationException("Cannot calculate the center position of an entity group");
    }

    var max = new FastVec3d(0, 0, 0);
    var min = new FastVec3d(double.MaxValue, double.MaxValue, double.MaxValue);
    foreach (var v in Positions) {
      if (v.X > max.X) { max.X = v.X; }
      if (v.X < min.X) { min.X = v.X; }

      if (v.Y > max.Y) { max.Y = v.Y; }
      if (v.Y < min.Y) { min.Y = v.Y; }

      if (v.Z > max.Z) { max.Z = v.Z; }
      if (v.Z < min.Z) { min.Z = v.Z; }
    }

    // This is the midpoint of the bounding box, not the mean: x values 0, 1 and 10 give 5.
    _center = new FastVec3d((max.X + min.X) / 2, (max.Y + min.Y) / 2, (max.Z + min.Z) / 2);
  }
}
