/*
 * Base for structure modules. It keeps the owning structure and a disposable bag that derived
 * modules add their subscriptions to, and disposing the module disposes that bag.
 */
using UniRx;
using UnityEngine;

namespace Game
{
    public abstract class StructureModuleBase : IStructureModule
    {
        public readonly ModularStructure Structure;
        public CompositeDisposable LifecycleObject { get; set; } = new CompositeDisposable();

        public StructureModuleBase(ModularStructure structure)
        {
            Structure = structure;
        }

        public virtual void Dispose()
        {
            LifecycleObject.Dispose();
        }
    }
}
