/*
 * A MonoBehaviour view of a structure that exposes its transform, colliders and renderers, finds
 * an AudioSource on its first child the first time one is asked for, and destroys its game object
 * on Dispose. SetParent reopens the audio lookup, and Dispose closes it.
 */
using System;
using UniRx;
using UnityEngine;

namespace Game
{
    public class SimpleStructureView : MonoBehaviour, IStructureView
    {
        private readonly CompositeDisposable _lifeCycleObject = new CompositeDisposable();
        /// <summary>
        /// Dispose clears this flag so later reads skip the audio lookup, and SetParent sets it
        /// again.
        /// </summary>
        [NonSerialized]
        private bool _canTryGetAudioSource = true;

        private AudioSource _audioSource;

        public Transform Transform => transform;
        public AudioSource AudioSource
        {
            get
            {
                // Unity's overloaded null check also treats a destroyed AudioSource as null, which
                // triggers a new lookup.
                if(_audioSource == null)
                {
                    if (!_canTryGetAudioSource)
                        return null;

                    // Only the first child is searched. With no children the getter returns null
                    // and caches nothing, so the next read tries again.
                    if (!(transform == null || gameObject == null) && transform.childCount > 0)
                    {
                        _audioSource = transform.GetChild(0).GetComponent<AudioSource>();

                        return _audioSource;
                    }
                    else
                        return null;
                }
                else
                {
                    return _audioSource;
                }
            }
        }

        public CompositeDisposable LifecycleObject => _lifeCycleObject;

        public void SetParent(Transform parent)
        {
            _canTryGetAudioSource = true;
            // Passing worldPositionStays false keeps the local transform values, so the view is
            // placed relative to the new parent.
            transform.SetParent(parent, worldPositionStays: false);
        }

        public void Dispose()
        {
            _canTryGetAudioSource = false;
            _lifeCycleObject.Dispose();
            // The lifecycle subscriptions are disposed before the game object is destroyed.
            Destroy(gameObject);
        }

        public Collider[] GetColliders() => GetComponentsInChildren<Collider>();
        public Renderer[] GetHologramReplacedRenderers() => GetComponentsInChildren<Renderer>();
    }
}
