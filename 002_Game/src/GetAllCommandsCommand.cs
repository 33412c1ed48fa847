using System.Linq;
using CommandService;
using Zenject;

namespace Game
{
    /// <summary>
    /// The command registry: creates one instance of every command of the game and registers it
    /// under its type and Id. It runs before the models load; commands that keep a model
    /// storage from their constructor get a live one that fills later.
    /// </summary>
    public class GetAllCommandsCommand : Command
    {
        public override string Id => "GetAllCommandsCommand";

        private readonly IInstantiator _instantiator;
        private readonly ICommandStorage _commandStorage;

        public GetAllCommandsCommand(IInstantiator instantiator, ICommandStorage commandStorage)
        {
            _instantiator = instantiator;
            _commandStorage = commandStorage;
        }

        /// <summary>
        /// Open generic commands such as LoadModelsCommand&lt;T&gt; are left out, and so is this
        /// one.
        /// </summary>
        protected override void DoSync()
        {
            var commandTypes = GetType().Assembly.GetTypes()
                .Where(type => type.IsSubclassOf(typeof(Command)) && !type.IsAbstract && !type.ContainsGenericParameters && type != GetType());
            foreach (var type in commandTypes)
            {
                _commandStorage.Register((Command) _instantiator.Instantiate(type));
            }
        }
    }
}
