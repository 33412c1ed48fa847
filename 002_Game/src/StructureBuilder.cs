/*
 * Builds plain structure entities and provides the shared setup that derived builders reuse. That
 * setup assigns the model id and orientation, the size from the structure model, a view parented
 * to the entity's transform, a reposition command, the destructible flag, and registration in the
 * entity list. Dependencies arrive in one inject protocol struct.
 */
using ModelService;
using UniRx;

namespace Game
{
    public class StructureBuilder : SceneEntityBuilder
    {
        protected readonly StructureViewBuilder ViewBuilder;
        protected readonly IModelStorage ModelStorage;
        private readonly IItemModelStorage<StructureModel> _structureModels;

        public StructureBuilder(StructureBuildInjectProtocol injectProtocol) : base(injectProtocol.EntityStorage)
        {
            ModelStorage = injectProtocol.ModelStorage;
            ViewBuilder = injectProtocol.ViewBuilder;
            // The structure models are looked up by model id to find each entity's size.
            _structureModels = ModelStorage.GetStorage<StructureModel>();
        }

        /// <summary>
        /// This overload passes entityName on as the model id and faces the structure Forward.
        /// </summary>
        public override SceneEntity Build(string guid, string entityName = null) => Build(guid, entityName, CellSide.Forward);

        public virtual SceneEntity Build(string guid, string modelId, CellSide orientation)
        {
            var structureEntity = new StructureEntity(guid);
            PrepareStructureData(structureEntity, modelId, orientation);
            RegisterEntity(structureEntity);
            return structureEntity;
        }

        protected void PrepareStructureData(StructureEntity structureEntity, string modelId, CellSide orientation)
        {
            PrepareEntityData(structureEntity, modelId);
            structureEntity.ModelId = modelId;
            structureEntity.Orientation = orientation;

            var model = _structureModels.Get(modelId);
            structureEntity.Size = model.Size;

            var view = ViewBuilder.BuildView(structureEntity);
            structureEntity.StructureView = view;
            view.SetParent(structureEntity.Transform);

            // The command is added to the entity's LifecycleObject, and StructureEntity.Dispose
            // also disposes it.
            structureEntity.OnStructureRepositionedCommand = new UniRx.ReactiveCommand().AddTo(structureEntity.LifecycleObject);

            // Only connector structures, meaning conveyors and pipes, are marked destructible.
            structureEntity.CanBeDestroyed = StructureHelper.IsStructureDestructible(modelId);

            // Membership in the list ends when the entity's LifecycleObject is disposed.
            AddToEntitiesList(structureEntity).AddTo(structureEntity.LifecycleObject);
        }

        public readonly struct StructureBuildInjectProtocol
        {
            public readonly IModelStorage ModelStorage;
            public readonly EntityService.EntityStorage EntityStorage;
            public readonly StructureViewBuilder ViewBuilder;

            public StructureBuildInjectProtocol(IModelStorage modelStorage, EntityService.EntityStorage entityStorage, StructureViewBuilder viewBuilder)
            {
                ModelStorage = modelStorage;
                EntityStorage = entityStorage;
                ViewBuilder = viewBuilder;
            }
        }
    }
}
