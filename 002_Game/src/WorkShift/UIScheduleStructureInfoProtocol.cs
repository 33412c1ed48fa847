/*
 * Setup for a structure entry in the schedule: name, time text, cell count, intersection, worker
 * and can-add flags, colour, sprite, parent, click and dispose commands, and a disposable group.
 */
using UniRx;
using UnityEngine;

namespace Game.WorkShift
{
  public struct UIScheduleStructureInfoProtocol
  {
    public string Name;
    public string Time;
    public int CellsCount;
    public bool HasIntersection;
    public bool HasWorker;
    public bool CanAdd;
    public Color Color;
    
    public Sprite StructureSprite;
    public Transform Parent;
    
    public ReactiveCommand ClickCommand;
    public ReactiveCommand DisposeCommand;
    
    public CompositeDisposable CompositeDisposable;
  }
}
