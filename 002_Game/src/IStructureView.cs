/*
 * Disposable scene view of a structure. It exposes its transform and a reparent call, its
 * colliders, the renderers listed for hologram replacement, an audio source, and a lifetime
 * disposable group.
 */
using System;
using UniRx;
using UnityEngine;

namespace Game
{
  public interface IStructureView : IDisposable
  {
    Transform Transform
    {
      get;
    }
    void SetParent(Transform transform);
    
    Collider[] GetColliders();
    
    Renderer[] GetHologramReplacedRenderers();
    
    AudioSource AudioSource { get; }
    CompositeDisposable LifecycleObject { get; }
  }
}
