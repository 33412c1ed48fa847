/*
 * Setup for a unit button: unit id and name, unit sprite, an action sprite held in a Stat,
 * selection and bubble state, parent, click and dispose commands, and a disposable group.
 */
using EntityService;
using UniRx;
using UnityEngine;

namespace Game.Structures.UI
{
  public struct UIUnitButtonProtocol
  {
    public string UnitId;
    public ReactiveCommand ClickCommand;
    public ReactiveCommand DisposeCommand;
    public CompositeDisposable Disposable;
    public Transform Parent;
    public Sprite UnitSprite;
    public Stat<Sprite> ActionSprite;
    public string UnitName;
    public bool IsSelected;
    public int BubbleState;
  }
}
