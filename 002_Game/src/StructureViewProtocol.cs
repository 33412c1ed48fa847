/*
 * Setup for a structure view: material, parent, position, scale, and commands for click, pointer
 * enter, pointer exit and despawn.
 */
using UniRx;
using UnityEngine;

namespace Game
{
  public struct StructureViewProtocol
  {
    public Material Material;
    public Transform Parent;
    public Vector3 Position;
    public Vector3 Scale;
    public ReactiveCommand OnClickCommand;
    public ReactiveCommand OnPointerEnterCommand;
    public ReactiveCommand OnPointerExitCommand;
    public ReactiveCommand DespawnCommand;
  }
}
