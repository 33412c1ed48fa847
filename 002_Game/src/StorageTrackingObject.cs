/*
 * A StorageObject that raises OnResourceCountChangedCommand with the changed key on every count
 * change. It carries a fresh Guid per instance, and trackers read its Content through GetContent.
 */
using System;
using System.Collections.Generic;
using ModelService;
using UniRx;

namespace Game
{
    public class StorageTrackingObject : StorageObject, ITrackingStorage
    {
        public Guid Guid { get; }

        public StorageTrackingObject(IReadOnlyDictionary<string, int> capacity, IModelStorage modelStorage) : base(
            capacity, modelStorage)
        {
            Guid = Guid.NewGuid();
            OnResourceCountChangedCommand = new ReactiveCommand<string>();
        }

        public IReadOnlyDictionary<string, int> GetContent() => Content;

        public IReactiveCommand<string> OnResourceCountChangedCommand { get; }

        protected override void ChangeResourceCount(string key, int value)
        {
            // The notification is sent after the base has written the count, so subscribers
            // already see the new value.
            base.ChangeResourceCount(key, value);
            OnResourceCountChangedCommand.Execute(key);
        }
    }
}
