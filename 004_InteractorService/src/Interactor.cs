/*
 * Builds a tree of interactors: a node creates children through its injected Zenject instantiator,
 * keeps them in a private list and sets their Parent. Disposing a node clears its subscriptions,
 * disposes its children last to first, then raises DisposeEvent, which closable children use to
 * leave their parent's list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using Zenject;

namespace InteractorService
{
    public abstract class Interactor : IInteractor
    {
        /// <summary>
        /// Zenject calls this after construction; every AddInteractor overload uses Instantiator,
        /// so children can be added only once injection has run.
        /// </summary>
        [Inject]
        private void Inject(IInstantiator instantiator)
        {
            Instantiator = instantiator;
        }

        protected IInstantiator Instantiator;

        private readonly List<IInteractor> _interactorList = new List<IInteractor>();
        public event Action DisposeEvent;

        protected readonly CompositeDisposable CompositeDisposable = new CompositeDisposable();

        public bool IsBranchStart { get; protected set; }
        public Interactor Parent;

        public virtual void Init()
        {
        }

        public T AddInteractor<T>(params object[] args) where T : Interactor
        {
            return AddInteractor<T>(typeof(T), args);
        }

        /// <summary>
        /// The cast throws InvalidCastException when type is not a T; Init is not called here.
        /// </summary>
        public T AddInteractor<T>(Type type, params object[] args) where T : Interactor
        {
            var interactorInstance = (T) Instantiator.Instantiate(type, args);
            _interactorList.Add(interactorInstance);
            interactorInstance.Parent = this;
            return interactorInstance; 
        }

        /// <summary>
        /// Unlike the Type and callback overloads, this one leaves Init to the caller.
        /// </summary>
        public T AddClosableInteractor<T>(params object[] args) where T : Interactor
        {
            var interactor = AddInteractor<T>(typeof(T), args);
            // When the child disposes itself, the handler removes it and disposes it once more.
            interactor.DisposeEvent += CloseInteractor;
            return interactor;
			
            void CloseInteractor()
            {
                // Unsubscribing first keeps the second Dispose's DisposeEvent from re-entering
                // this handler; Remove is false when the parent already dropped the child, so it
                // is not disposed again.
                interactor.DisposeEvent -= CloseInteractor;
                if (_interactorList.Remove(interactor))
                    interactor.Dispose();
            }
        }
        public T AddClosableInteractor<T>(Type type, params object[] args) where T : Interactor
        {
            var interactor = AddInteractor<T>(type, args);
            interactor.Init();
            interactor.DisposeEvent += CloseInteractor;
			
            void CloseInteractor()
            {
                interactor.DisposeEvent -= CloseInteractor;
                if (_interactorList.Remove(interactor))
                    interactor.Dispose();
            }
			
            return interactor;
        }

        public T AddClosableInteractor<T>(Action callback, params object[] args) where T : Interactor
        {
            var interactor = AddInteractor<T>(typeof(T), args);
            interactor.Init();
            interactor.DisposeEvent += CloseInteractor;

            void CloseInteractor()
            {
                interactor.DisposeEvent -= CloseInteractor;
                if (_interactorList.Remove(interactor))
                    interactor.Dispose();
                // Runs whether or not the child was still in the list.
                callback();
            }

            return interactor;
        } 
        
        protected void RemoveInteractor<T>()
            where T : IInteractor
        {
            RemoveInteractor<T>(typeof(T));
        }

        protected void RemoveInteractor<T>(Type type)
            where T : IInteractor
        {
            // Matches the exact runtime type, so subclasses of type are not removed; T only
            // constrains the call.
            var interactors = _interactorList.Where(interactor => interactor.GetType() == type);
            foreach (var interactor in interactors)
            {
                _interactorList.Remove(interactor);
                interactor.Dispose();
                // Stops after the first match, because continuing would enumerate the lazy Where
                // over a list just modified and throw.
                break; 
            }
        }

        public virtual void Dispose()
        {
            CompositeDisposable.Clear();
            Clear();
            DisposeEvent?.Invoke();
        }

        private void Clear()
        {
            // Walks backwards because a closable child's handler removes it from this list during
            // its Dispose; with three children, disposing index 2 removes it and indices 1 and 0
            // still point at the other two.
            for (var index = _interactorList.Count - 1; index >= 0; index--)
            {
                try
                {
                    _interactorList[index].Dispose();
                }
                catch (Exception)
                {
                }
            }
            _interactorList.Clear();
        }
    }
}
