/*
 * Disposable structure part exposing a CompositeDisposable that groups subscriptions tied to its
 * lifetime.
 */
using System;
using UniRx;

namespace Game
{
  public interface IStructureModule : IDisposable
  {
    CompositeDisposable LifecycleObject
    {
      get;
    }
  }
}
