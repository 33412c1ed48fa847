/*
 * Storage with a Guid identity, a read-only map of counts by resource id, and a command that
 * carries a resource id when that resource's count changes.
 */
using System;
using System.Collections.Generic;
using UniRx;

namespace Game
{
  public interface ITrackingStorage : IStorage
  {
    Guid Guid { get; }
    IReadOnlyDictionary<string, int> GetContent();
    IReactiveCommand<string> OnResourceCountChangedCommand { get; }
  }
}
