/*
 * Item model read from a dictionary through its Id, FieldSize and CellSize keys.
 */
using System.Collections;
using Core;
using ModelService;
using UnityEngine;

namespace Game.Models
{
  public struct SceneLocationEntityModel : IItemModel
  {
    public readonly Vector2 FieldSize;
    public readonly Vector2 CellSize;

    private readonly string _id;
    public readonly string Id => _id;

    public SceneLocationEntityModel(IDictionary ht)
    {
      // A struct constructor must assign every field, and each out argument here does so for one
      // field.
      ParseUtil.TryGetValue<string>(ht, "Id", out _id);
      ParseUtil.TryGetValue<Vector2>(ht, "FieldSize", out FieldSize);
      ParseUtil.TryGetValue<Vector2>(ht, "CellSize", out CellSize);
    }
  }
}
