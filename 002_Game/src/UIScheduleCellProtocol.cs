/*
 * Setup for a schedule cell: remove and dispose commands, disposable group, service time, parent,
 * colour, structure name and sprite.
 */
using UniRx;
using UnityEngine;

namespace Game
{
  public struct UIScheduleCellProtocol
  {
    public ReactiveCommand RemoveCommand;
    public ReactiveCommand DisposeCommand;

    public CompositeDisposable CompositeDisposable;
    public int ServiceTime;
    public Transform Parent;
    public Color Color;
    public string StructureName;
    public Sprite Sprite;
  }
}
