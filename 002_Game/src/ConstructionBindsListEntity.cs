/*
 * Associates button keys with lists of structure entities. Each binding returns a handle that
 * removes the key only if the key still holds the same list instance. Lookups never return null.
 */
using System;
using System.Collections.Generic;
using EntityService;
using UniRx;

namespace Game
{
    public class ConstructionBindsListEntity : IEntity
    {
        private Dictionary<string, List<StructureEntity>> _constructionList = new Dictionary<string, List<StructureEntity>>();

        public string Guid => nameof(ConstructionBindsListEntity);
        
        public IDisposable BindStructureToButton(List<StructureEntity> structures, string buttonKey)
        {
            // Binding a key again replaces the previous list; disposing the older handle then
            // leaves the newer binding.
            _constructionList[buttonKey] = structures;
            return Disposable.Create(() =>
            {
                if (_constructionList.TryGetValue(buttonKey, out var bound) && bound == structures)
                    _constructionList.Remove(buttonKey);
            });
        }

        public void Dispose()
        {
            _constructionList.Clear();
        }

        /// <summary>
        /// A null key, a missing key or a null stored list gives a fresh empty list on each call.
        /// Otherwise the stored list itself is returned, so changing it alters the binding.
        /// </summary>
        public List<StructureEntity> GetStructuresByButton(string key) =>
            key != null && _constructionList.TryGetValue(key, out var structures) && structures != null
                ? structures
                : new List<StructureEntity>();
    }
}
