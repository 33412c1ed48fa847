using UnityEngine;

namespace Game.Units
{
    /// <summary>
    /// Spawns a unit's view from the pool of its type and names it after the model.
    /// </summary>
    public class UnitViewBuilder
    {
        private readonly UnitViewFactoryManager _factoryManager;

        public UnitViewBuilder(UnitViewFactoryManager factoryManager)
        {
            _factoryManager = factoryManager;
        }

        public UnitView Build(UnitModel model)
        {
            var view = _factoryManager.Create(model.UnitType);
            view.SetName(model.Name);
            view.SetAnimator(view.GetComponent<Animator>());
            return view;
        }
    }
}
