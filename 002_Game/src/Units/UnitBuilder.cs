using System.Collections.Generic;
using CommandService;
using EntityService;
using ModelService;
using Services;

namespace Game.Units
{
    /// <summary>
    /// Builds a unit from its UnitModel: view, stats and state machine. The unit is added to the
    /// gameplay units and registered as a scene entity.
    /// </summary>
    public class UnitBuilder : SceneEntityBuilder
    {
        private readonly IModelStorage _modelStorage;
        private readonly ICommandStorage _commandStorage;
        private readonly ISpriteAssetManager _spriteAssetManager;
        private readonly UnitViewBuilder _viewBuilder;

        public UnitBuilder(EntityStorage entityStorage, IModelStorage modelStorage, ICommandStorage commandStorage,
            ISpriteAssetManager spriteAssetManager, UnitViewBuilder viewBuilder) : base(entityStorage)
        {
            _modelStorage = modelStorage;
            _commandStorage = commandStorage;
            _spriteAssetManager = spriteAssetManager;
            _viewBuilder = viewBuilder;
        }

        /// <summary>
        /// Unlike the base builder, the first argument is the unit's model id; the entity takes the
        /// given guid.
        /// </summary>
        public override SceneEntity Build(string modelId, string guid)
        {
            var model = _modelStorage.GetItem<UnitModel>(modelId);
            var unit = new UnitEntity(guid);

            var view = _viewBuilder.Build(model);
            // The entity follows its view, so its grid cell and camera tracking move with the unit.
            unit.Transform = view.transform;

            unit.Stats.Set(UnitEntity.ModelKey, modelId);
            unit.Stats.Set(UnitEntity.NameKey, model.Name);
            unit.Stats.Set(UnitEntity.AvatarKey, _spriteAssetManager.GetSprite(model.Avatar));
            unit.Stats.Set(UnitEntity.ViewKey, view);
            if (model.Stats != null)
            {
                foreach (var stat in model.Stats)
                    unit.Stats.Set(stat.Key, stat.Value);
            }

            // The bear machine enters idle at once, so the view must be stored before this.
            if (model.UnitType == UnitType.Bear)
                _commandStorage.Get<SetBearStateMachineCommand>().Execute(unit);
            else
                _commandStorage.Get<SetRobotStateMachineCommand>().Execute(unit);

            var gameplayEntity = EntityStorage.GetSingleByType<GameplayEntity>();
            gameplayEntity.Stats.Get<HashSet<UnitEntity>>(GameplayEntity.Units).Value.Add(unit);

            RegisterEntity(unit);
            return unit;
        }
    }
}
