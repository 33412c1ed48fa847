/*
 * Reactive set of entities of one type, keyed in storage by a Guid built from the type name.
 * Adding returns a removal handle and raises OnElementAdded. Removal through that handle raises
 * OnElementRemoved, and IsNotEmptyProperty follows the count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EntityService;
using UniRx;

namespace Game
{
    public class EntitiesList<T> : IEntity, IEnumerable<T> where T : class
    {
        public ReactiveCommand<T> OnElementAdded = new ReactiveCommand<T>();
        public ReactiveCommand<T> OnElementRemoved = new ReactiveCommand<T>();

        private HashSet<T> _list = new HashSet<T>();
        private BoolReactiveProperty _isNotEmpty = new BoolReactiveProperty(false);

        public bool IsNotEmpty => _isNotEmpty.Value;
        public IReadOnlyReactiveProperty<bool> IsNotEmptyProperty => _isNotEmpty;
        public string Guid => typeof(T) + "_entity_list";
        
        public IEnumerator<T> GetEnumerator() => _list.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _list.GetEnumerator();

        /// <summary>
        /// A duplicate add changes nothing and returns null, so callers must allow a null handle.
        /// The set and the flag are updated before the event fires, so subscribers already see the
        /// element.
        /// </summary>
        public IDisposable AddElement(T instance)
        {
            if (!_list.Contains(instance))
            {
                _list.Add(instance);
                _isNotEmpty.Value = true;
                OnElementAdded.Execute(instance);
                return Disposable.Create(() => RemoveElement(instance));
            }

            return default;
        }

        public void Dispose()
        {
            _list.Clear();
            OnElementAdded.Dispose();
            OnElementRemoved.Dispose();
            _isNotEmpty.Dispose();
        }
        
        private void RemoveElement(T instance)
        {
            if (_list.Contains(instance))
            {
                _list.Remove(instance);
                // The flag is recomputed before the event fires; removing the last element, for
                // example, sets it to false first.
                _isNotEmpty.Value = _list.Count > 0;
                OnElementRemoved.Execute(instance);
            }
        }
    }
}
