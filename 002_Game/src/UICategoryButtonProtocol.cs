/*
 * Setup for a category button: id, name, lock flag, parent, a selection command with a bool, a
 * click command with a string, a despawn command and a disposable group.
 */
using UniRx;
using UnityEngine;

namespace Game
{
  public struct UICategoryButtonProtocol
  {
    public string CategoryId;
    public string CategoryName;
    public bool IsLocked;
    public Transform Parent;
    
    public ReactiveCommand<bool> SelectedCommand;
    public ReactiveCommand<string> ClickCommand;
    public ReactiveCommand DespawnCommand;
    public CompositeDisposable CompositeDisposable;
  }
}
