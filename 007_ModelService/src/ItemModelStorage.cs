/*
 * Keeps the models of one type twice: a dictionary by Id for lookups, and a list in registration
 * order for GetAll.
 */
using System.Collections.Generic;

namespace ModelService
{
    internal class ItemModelStorage<T> : IItemModelStorage<T>, IItemModelRegistry where T : IItemModel
    {
        private readonly List<T> _models = new List<T>();
        private readonly Dictionary<string, T> _modelsById = new Dictionary<string, T>();

        public T Get(string id)
        {
            return _modelsById.TryGetValue(id, out var model) ? model : default;
        }

        public bool HasKey(string id)
        {
            return _modelsById.ContainsKey(id);
        }

        public T[] GetAll()
        {
            // Returns a copy, so a caller changing the array does not change the storage.
            return _models.ToArray();
        }

        /// <summary>
        /// An id already present keeps its model.
        /// </summary>
        public bool TryAdd(IItemModel model)
        {
            // The dictionary is tried first, so a duplicate Id never reaches the list and the two
            // collections always hold the same models.
            if (!_modelsById.TryAdd(model.Id, (T) model))
            {
                return false;
            }
            _models.Add((T) model);
            return true;
        }
    }
}
