/*
 * Base for systems driven by Zenject fixed ticks. Init registers the system through AddFixed, and
 * Dispose unregisters it before base disposal. Subclasses implement FixedTick and must call
 * base.Init, or they never tick.
 */
using Zenject;

namespace Game.Systems
{
    public abstract class FixedTickSystem : SystemBase, IFixedTickable
    {
        protected readonly TickableManager TickableManager;

        public FixedTickSystem(TickableManager tickableManager)
        {
            TickableManager = tickableManager;
        }

        public override void Init()
        {
            base.Init();
            TickableManager.AddFixed(this);
        }

        public abstract void FixedTick();

        public override void Dispose()
        {
            TickableManager.RemoveFixed(this);
            base.Dispose();
        }
    }
}
