/*
 * Setup for a UI marker with observable screen position and size: background and foreground icons,
 * foreground size factor, parent, alpha and dispose action.
 */
using UniRx;
using UnityEngine;

namespace Game.UI
{
  public struct WorldSpaceUiMarkerProtocol
  {
    public IReadOnlyReactiveProperty<Vector2> ScreenPositionProperty;
    public Sprite BackgroundIcon;
    public Sprite ForegroundIcon;
    public float ForegroundIconSizeCf;
    public IReadOnlyReactiveProperty<Vector2> SizeProperty;
    public ReactiveCommand DisposeAction;
    public RectTransform Parent;
    public float Alpha;
  }
}
