/*
 * Setup for an urgent button: click and dispose commands, parent, position, camera, sprite and an
 * animation flag.
 */
using UniRx;
using UnityEngine;

namespace Game.Structures.UI
{
  public struct UrgentButtonProtocol
  {
    public ReactiveCommand ClickCommand;
    public ReactiveCommand OnDisposeCommand;
    public Transform Parent;

    public Vector3 Position;
    public Camera Camera;
    public Sprite Sprite;
    public bool NeedAnimate;
  }
}
