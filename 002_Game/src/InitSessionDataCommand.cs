/*
 * Creates the session data entity when the command runs. Zenject builds the SessionDataContainer
 * with its dependencies, its currency is then filled from the session currency model, and only
 * after that is it registered in the entity storage.
 */
using CommandService;
using EntityService;
using Zenject;

namespace Game
{
    public class InitSessionDataCommand : Command
    {
        private readonly IInstantiator _instantiator;
        private readonly EntityStorage _entityStorage;

        public override string Id => "InitSessionDataCommand";
        
        public InitSessionDataCommand(
            IInstantiator instantiator,
            EntityStorage entityStorage)
        {
            _instantiator = instantiator;
            _entityStorage = entityStorage;
        }
        
        protected override void DoSync()
        {
            SessionDataContainer sessionDataContainer = _instantiator.Instantiate<SessionDataContainer>();
            sessionDataContainer.SetDefaultValues();
            _entityStorage.RegisterEntity(sessionDataContainer);
        }
    }
}
