/*
 * Base for systems: Init is empty by default, and Dispose clears CompositeDisposable, disposing
 * everything subclasses added to it.
 */
using System;
using UniRx;

namespace Game
{
    public abstract class SystemBase : IDisposable
    {
        readonly protected CompositeDisposable CompositeDisposable = new CompositeDisposable();

        public virtual void Init(){}
        public virtual void Dispose()
        {
            CompositeDisposable.Clear();
        }
    }
}
