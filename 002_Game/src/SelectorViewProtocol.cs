/*
 * Setup for the placement selector view: validity, common, warning and error materials, observable
 * occupied cells, orientation and availability, cell scale, and a despawn command.
 */
using Game.UI;
using UniRx;
using UnityEngine;

namespace Game
{
  public struct SelectorViewProtocol
  {
    public bool IsValid;
    public Material WarningMaterial;
    public Material CommonMaterial;
    public Material ErrorMaterial;
    public IReactiveCollection<CellData> OccupiedCells;
    public IReadOnlyReactiveProperty<Game.CellSide> OrientationProperty;
    public IReadOnlyReactiveProperty<bool> IsBuildingAvailableProperty;
    public Vector2 CellScale;
    public ReactiveCommand DespawnCommand;
  }
}
