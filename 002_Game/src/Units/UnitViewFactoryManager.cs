using Zenject;

namespace Game.Units
{
    /// <summary>
    /// Picks the view pool for a unit type. The factories are resolved on each call, because the
    /// BearView and RobotView pools are bound only once their prefabs have loaded.
    /// </summary>
    public class UnitViewFactoryManager
    {
        private readonly DiContainer _container;

        public UnitViewFactoryManager(DiContainer container)
        {
            _container = container;
        }

        public UnitView Create(UnitType unitType)
        {
            switch (unitType)
            {
                case UnitType.Robot:
                    return _container.Resolve<RobotView.Factory>().Create();
                default:
                    return _container.Resolve<BearView.Factory>().Create();
            }
        }
    }
}
