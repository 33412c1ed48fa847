/*
 * Keeps one item storage per model type, created on first use, and sends every typed read and
 * every registration to it. Reads use its IItemModelStorage<T> side, while TryRegister, which gets
 * its type only at run time, writes through IItemModelRegistry.
 */
using System;
using System.Collections.Generic;

namespace ModelService
{
    public class ModelStorage : IModelStorage
    {
        private readonly Dictionary<Type, IItemModelRegistry> _storages = new Dictionary<Type, IItemModelRegistry>();

        public IItemModelStorage<T> GetStorage<T>() where T : IItemModel
        {
            return (IItemModelStorage<T>) GetRegistry(typeof(T));
        }

        public T GetItem<T>(string id) where T : IItemModel
        {
            return GetStorage<T>().Get(id);
        }

        public bool HasKey<T>(string id) where T : IItemModel
        {
            return GetStorage<T>().HasKey(id);
        }

        public IEnumerable<T> GetAllItems<T>() where T : IItemModel
        {
            return GetStorage<T>().GetAll();
        }

        public T GetSingle<T>() where T : IItemModel
        {
            // Takes element 0 of the array, so a type with no models throws here instead of
            // returning default.
            return GetStorage<T>().GetAll()[0];
        }

        public bool TryRegister(Type type, IItemModel model)
        {
            return GetRegistry(type).TryAdd(model);
        }

        /// <summary>
        /// Creates the storage of a type on first use, so a storage asked for before its models are
        /// loaded is the one they are loaded into.
        /// </summary>
        private IItemModelRegistry GetRegistry(Type type)
        {
            if (!_storages.TryGetValue(type, out var storage))
            {
                // The generic type is closed at run time because TryRegister has only a Type, and
                // the cast holds since ItemModelStorage implements IItemModelRegistry.
                storage = (IItemModelRegistry) Activator.CreateInstance(typeof(ItemModelStorage<>).MakeGenericType(type));
                _storages.Add(type, storage);
            }
            return storage;
        }
    }
}
