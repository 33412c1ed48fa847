using Zenject;

namespace Game.Systems
{
    /// <summary>
    /// Наследники этого класса вызывают свой метод при вызове метода у диспетчера.
    /// </summary>
    public abstract class UpdateTickSystem : SystemBase, ITickable
    {
        protected readonly TickableManager TickableManager;

        public UpdateTickSystem(TickableManager tickableManager)
        {
            TickableManager = tickableManager;
        }

        /// <summary>
        /// Выполняет базовую инициализацию: 
        /// Подписка на вызов Tick в нужный момент сцены.
        /// </summary>
        public override void Init()
        {
            base.Init();
            // Registration happens in Init, so Tick is not called before Init.
            TickableManager.Add(this);
        }

        /// <summary>
        /// В зависимости от особенностей реализации.
        /// </summary>
        public abstract void Tick();

        /// <summary>
        /// В зависимости от особенностей реализации.
        /// </summary>
        public override void Dispose()
        {
            // Unregistered before base disposal so Tick is not called on a disposed system.
            TickableManager.Remove(this);
            base.Dispose();
        }
    }
}
