/*
 * Advances resource transport every frame using Time.deltaTime. Tick receivers get their
 * TransportationTick first. Then each assembled chain is walked from its last connection back to
 * its first, and for each connection found in the shared list the receiving port is ticked before
 * the sending port. Two flags mirror the lists' IsNotEmptyProperty, so a frame skips lists that
 * are empty.
 */
using EntityService;
using UniRx;
using UnityEngine;
using Zenject;

namespace Game.Systems
{
    public class ResourcesTransportationSystem: UpdateTickSystem
    {
        private readonly EntityStorage _entityStorage;
        
        private EntitiesList<TransportationChain> _transportationChains;
        private EntitiesList<ITransportationTickReceiver> _transportationTickReceivers;
        
        private ConnectionsListEntity _connectionsList;
        
        private bool _transportationChainsExists = false;
        private bool _transportationTickReceiversExists = false;

        public ResourcesTransportationSystem(TickableManager tickableManager, EntityStorage entityStorage) : base(tickableManager)
        {
            _entityStorage = entityStorage;
        }

        public override void Init()
        {
            base.Init();
            
            _transportationChains = _entityStorage.GetSingleByType<EntitiesList<TransportationChain>>();
            _transportationTickReceivers = _entityStorage.GetSingleByType<EntitiesList<ITransportationTickReceiver>>();
            
            _connectionsList = _entityStorage.GetSingleByType<ConnectionsListEntity>();

            // These subscriptions keep the flags current, so Tick avoids enumerating empty lists.
            _transportationChains.IsNotEmptyProperty.Subscribe(x => _transportationChainsExists = x).AddTo(CompositeDisposable);
            _transportationTickReceivers.IsNotEmptyProperty.Subscribe(x => _transportationTickReceiversExists = x).AddTo(CompositeDisposable);
        }

        public override void Tick()
        {
            var deltaTime = Time.deltaTime;

            if (_transportationTickReceiversExists)
            {
                foreach (var receiver in _transportationTickReceivers)
                {
                    receiver.TransportationTick(deltaTime);
                }
            }
            
            if (!_transportationChainsExists)
            {
                return;
            }
            
            foreach (var chain in _transportationChains)
            {
                var length = chain.Length;
                // Chains list connections from start to end, so walking backward ticks downstream
                // connections before the ones that feed them in the same frame.
                for (var i = length - 1; i >= 0; i--)
                {
                    var connectionIndex = chain.Connections[i];
                    // A connection id that is no longer in the list is skipped, and the rest of
                    // the chain still ticks.
                    if (_connectionsList.TryGetConnection(connectionIndex, out var connection))
                    {
                        // Within one connection the receiver is ticked before the sender.
                        connection.ReceivingPort.ReceivingTick(deltaTime);
                        connection.SendingPort.SendingTick(deltaTime);
                    }
                }
            }
        }
    }
}
