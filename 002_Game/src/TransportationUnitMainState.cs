/*
 * The Active state for structures that do not produce. Entering connects the structure through the
 * set-connection-status command, exiting disconnects it, and updates and disposal do nothing.
 * AssignStructure has to be called before Enter or Exit, because both pass _structure to the
 * command.
 */
using System;
using CommandService;
using Game.ModularStructureStates;

namespace Game
{
    public class TransportationUnitMainState : IModularStructureState, IDisposable
    {
        private readonly ICommandStorage _commandStorage;

        protected ModularStructure _structure;

        public TransportationUnitMainState(ICommandStorage commandStorage)
        {
            _commandStorage = commandStorage;
        }

        public virtual void AssignStructure(ModularStructure structure) => _structure = structure;
        public virtual void Update(float deltaTime)
        {
        }
        public virtual void Enter()
        {
            var connectStatusCommand = _commandStorage.Get<SetStructureConnectionStatusCommand>();
            connectStatusCommand.Connect(_structure);
        }

        public virtual void Exit()
        {
            var connectStatusCommand = _commandStorage.Get<SetStructureConnectionStatusCommand>();
            connectStatusCommand.Disconnect(_structure);
        }

        public virtual void Dispose()
        {
        }
    }
}
