/*
 * Setup for a unit row in the schedule: avatar, name, parent, dispose and add-structure commands,
 * disposable group, shift start time and briefing text.
 */
using UniRx;
using UnityEngine;

namespace Game
{
  public struct UIScheduleUnitInfoProtocol
  {
    public Sprite Avatar;
    public string Name;
    public Transform Parent;

    public ReactiveCommand DisposeCommand;
    public ReactiveCommand AddStructureCommand;
    
    public CompositeDisposable CompositeDisposable;

    public int ShiftStartTime;
    public string BriefingText;
  }
}
