/*
 * Contract for flags keyed by IFlagEntity types: add by Guid, remove one, all of a type or through
 * a disposable, and query presence directly or reactively.
 */
using System;
using UniRx;

namespace Services
{
    public interface IFlagsManager
    {
        bool HasFlag<T>() where T : IFlagEntity;
        Guid AddFlag<T>() where T : IFlagEntity;
        IDisposable AddTemporalFlag<T>() where T : IFlagEntity;
        void RemoveFlag<T>(Guid guid) where T : IFlagEntity;
        void RemoveAllFlagsOfType<T>() where T : IFlagEntity;
        IReadOnlyReactiveProperty<bool> GetOrCreateFlagReactiveProperty<T>() where T : IFlagEntity;
    }
}
