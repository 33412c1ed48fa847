// Replacement for Zenject's TickableManager: ticks its tickables once a frame from a kernel object in the scene, in
// the order they were added; one added during a tick starts on the next frame, a removal counts at once.
using System.Collections.Generic;
using UnityEngine;

namespace Zenject
{
    public interface ITickable
    {
        void Tick();
    }

    public interface IFixedTickable
    {
        void FixedTick();
    }

    public class TickableManager
    {
        private readonly List<ITickable> _tickables = new List<ITickable>();
        private readonly List<IFixedTickable> _fixedTickables = new List<IFixedTickable>();

        public TickableManager() => new GameObject("Kernel").AddComponent<MonoKernel>().TickableManager = this;

        public void Add(ITickable tickable) => _tickables.Add(tickable);
        public void Remove(ITickable tickable) => _tickables.Remove(tickable);
        public void AddFixed(IFixedTickable tickable) => _fixedTickables.Add(tickable);
        public void RemoveFixed(IFixedTickable tickable) => _fixedTickables.Remove(tickable);

        public void Update()
        {
            foreach (var tickable in _tickables.ToArray())
                if (_tickables.Contains(tickable))
                    tickable.Tick();
        }

        public void FixedUpdate()
        {
            foreach (var tickable in _fixedTickables.ToArray())
                if (_fixedTickables.Contains(tickable))
                    tickable.FixedTick();
        }
    }

    public class MonoKernel : MonoBehaviour
    {
        internal TickableManager TickableManager;

        private void Update() => TickableManager.Update();

        private void FixedUpdate() => TickableManager.FixedUpdate();
    }
}
