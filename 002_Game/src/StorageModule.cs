/*
 * A StorageObject that also acts as a structure module and a tracked storage. Every change to a
 * resource count goes through the overridden ChangeResourceCount, which raises
 * OnResourceCountChangedCommand with the changed key. Each instance gets a fresh Guid.
 */
using System;
using System.Collections.Generic;
using EntityService;
using ModelService;
using UniRx;

namespace Game
{
    public class StorageModule : StorageObject, IStructureModule, ITrackingStorage
    {
        private readonly ReactiveCommand<string> _onResourceCountChangedCommand = new();
        public CompositeDisposable LifecycleObject { get; set; } = new();
        private readonly Guid _guid;
        
        public Guid Guid => _guid;

        public IReactiveCommand<string> OnResourceCountChangedCommand => _onResourceCountChangedCommand;
        
        public StorageModule(IReadOnlyDictionary<string, int> capacity, IModelStorage modelStorage) : base(capacity, modelStorage)
        {
            _guid = Guid.NewGuid();
        }

        public override void Dispose()
        {
            _onResourceCountChangedCommand.Dispose();
            // Disposing LifecycleObject also releases whatever was added to it, such as the
            // tracking registration that StorageModuleBuilder attaches.
            LifecycleObject.Dispose();
            base.Dispose();
        }

        public IReadOnlyDictionary<string, int> GetContent() => Content;

        protected override void ChangeResourceCount(string key, int value)
        {
            base.ChangeResourceCount(key, value);
            _onResourceCountChangedCommand.Execute(key);
        }
    }
}
