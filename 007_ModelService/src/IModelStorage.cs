using System;
using System.Collections.Generic;

namespace ModelService
{
    public interface IModelStorage
    {
        /// <summary>
        /// The storage is live: models registered later show up in it.
        /// </summary>
        IItemModelStorage<T> GetStorage<T>() where T : IItemModel;
        T GetItem<T>(string id) where T : IItemModel;
        bool HasKey<T>(string id) where T : IItemModel;
        IEnumerable<T> GetAllItems<T>() where T : IItemModel;

        /// <summary>
        /// The first model of the type, for tables of one row.
        /// </summary>
        T GetSingle<T>() where T : IItemModel;

        /// <summary>
        /// Adds the model under the type and its Id, unless that Id is already there; returns
        /// whether it was added.
        /// </summary>
        bool TryRegister(Type type, IItemModel model);
    }
}
