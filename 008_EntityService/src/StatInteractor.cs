using System;
using InteractorService;
using UniRx;

namespace EntityService
{
    /// <summary>
    /// Binds a callback to a stat for the life of the interactor.
    /// </summary>
    public class StatInteractor : Interactor
    {
        /// <summary>
        /// With invokeOnInit the callback also runs once now with the current value, for views
        /// that must show it before the first change.
        /// </summary>
        public void Init<T>(Stat<T> stat, Action<Stat<T>, StatChangeData<T>> onChanged, bool invokeOnInit = false)
        {
            void OnValueChange(StatChangeData<T> data) => onChanged(stat, data);

            stat.OnValueChange += OnValueChange;
            Disposable.Create(() => stat.OnValueChange -= OnValueChange).AddTo(CompositeDisposable);

            if (invokeOnInit)
            {
                onChanged(stat, new StatChangeData<T>(stat.Value));
            }
        }
    }
}
