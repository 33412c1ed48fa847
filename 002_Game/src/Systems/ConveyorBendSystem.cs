/*
 * Keeps the bend of each conveyor belt or pipe segment in step with its neighbours. Entity list
 * events and repositioning of transporting structures only raise a dirty flag, and the next
 * FixedTick does the work once, however many events arrived. That pass maps every belt by grid
 * cell. For each belt it tests the cell ahead, then the left side, then the right side, looking
 * for a compatible belt running the matching way or a connector facing back. BendConveyor rebuilds
 * the view only when the chosen rotation differs from the current one. Init must run before
 * ticking, since it fetches the entity lists and the appearance command.
 */
using System;
using System.Collections.Generic;
using EntityService;
using UnityEngine;
using UniRx;
using Zenject;

namespace Game.Systems
{
    public class ConveyorBendSystem : FixedTickSystem
    {
        private readonly EntityStorage _entityStorage;
        private readonly StructureViewBuilder _viewBuilder;
        private readonly CommandService.ICommandStorage _commandStorage;
        private ChangeStructureAppearanceCommand _changeAppearanceCommand;
        private EntitiesList<TransportingStructure> _transportingStructures;
        private EntitiesList<ConveyorBeltEntity> _conveyorBelts;
        /// <summary>
        /// Dirty flag set by add, remove and reposition events and cleared at the start of the next
        /// recalculation, so many events in one tick cost a single pass.
        /// </summary>
        private bool _needRecalculation = false;
        /// <summary>
        /// Mirrors IsNotEmptyProperty of the belt list so FixedTick can skip the pass when there
        /// are no belts.
        /// </summary>
        private bool _conveyorBeltsExists = false;
        /// <summary>
        /// Reposition subscriptions per structure, kept so OnStructureRemoved can take a single one
        /// out of the composite.
        /// </summary>
        private Dictionary<TransportingStructure, IDisposable> _subscriptions = new();

        
        public ConveyorBendSystem(
            StructureViewBuilder viewBuilder,
            EntityStorage entityStorage,
            TickableManager tickableManager,
            CommandService.ICommandStorage commandStorage) : base(tickableManager)
        {
            _viewBuilder = viewBuilder;
            _entityStorage = entityStorage;
            _commandStorage = commandStorage;
        }

        public override void Init()
        {
            base.Init();
            _transportingStructures = _entityStorage.GetSingleByType<EntitiesList<TransportingStructure>>();
            _conveyorBelts = _entityStorage.GetSingleByType<EntitiesList<ConveyorBeltEntity>>();
            _changeAppearanceCommand = _commandStorage.Get<ChangeStructureAppearanceCommand>();
            // A new belt can change its own bend and its neighbours' bends, so it only marks the
            // flag.
            _conveyorBelts.OnElementAdded
                .Subscribe(_ => _needRecalculation = true)
                .AddTo(CompositeDisposable);
            
            _transportingStructures.OnElementAdded
                .Subscribe(OnStructureAdded)
                .AddTo(CompositeDisposable);
            
            _transportingStructures.OnElementRemoved
                .Subscribe(OnStructureRemoved)
                .AddTo(CompositeDisposable);
            
            _conveyorBelts.IsNotEmptyProperty
                .Subscribe(x => _conveyorBeltsExists = x)
                .AddTo(CompositeDisposable);
        }
        
        public override void Dispose()
        {
            base.Dispose();
            _subscriptions.Clear();
        }

        public override void FixedTick()
        {
            if (_needRecalculation)
            {
                // Cleared before the empty check, so the flag does not stay raised while there are
                // no belts; adding a belt raises it again.
                _needRecalculation = false;
                if (!_conveyorBeltsExists) return;
                // Keyed by grid cell; if two belts report the same cell, the later one in the list
                // is kept.
                Dictionary<Vector2Int, ConveyorBeltEntity> conveyorMap = new();
                foreach (var conveyor in _conveyorBelts)
                {
                    conveyorMap[conveyor.WorldGridPos] = conveyor;
                }
                
                var connectorsMap = _entityStorage.GetSingleByType<ConnectorsMapEntity>();
                
                foreach (var conveyor in _conveyorBelts)
                {
                    var originalOrientation = conveyor.Structure.Orientation;
                    var originalPosition = conveyor.WorldGridPos;
                    var transportConfig = conveyor.TransportationConfig;
                    
                    // Example: a belt at (3,4) whose orientation gives (1,0) looks at (4,4).
                    var frontPos = originalPosition + originalOrientation.ToVector2Int();
                    // Straight is tested first: either a compatible belt ahead that faces the same
                    // way, or a connector of this port type at that cell, queried with the
                    // opposite orientation so it faces back toward this belt.
                    if ((conveyorMap.TryGetValue(frontPos, out var frontConveyor)
                         && transportConfig.IsCompatible(frontConveyor.TransportationConfig) 
                         && frontConveyor.Structure.Orientation == originalOrientation) 
                        || connectorsMap.IsConnectorPresent(frontPos, transportConfig.PortType, originalOrientation.ToOpposite()))
                    {
                        // The current rotation is checked first so an unchanged belt keeps its
                        // view instead of being rebuilt on every pass.
                        if (conveyor.ConveyorRotation != ConveyorRotation.NoRotation) BendConveyor(conveyor, ConveyorRotation.NoRotation);
                    } 
                    else
                    {
                        // Left is tried only when nothing continues straight; a neighbour there
                        // counts only if it points in the leftSide direction, away from this belt.
                        var leftSide = originalOrientation.Rotate(-1);
                        var leftPos = originalPosition + leftSide.ToVector2Int();

                        if ((conveyorMap.TryGetValue(leftPos, out var leftConveyor)
                             && transportConfig.IsCompatible(leftConveyor.TransportationConfig)
                             && leftConveyor.Structure.Orientation == leftSide) 
                            || connectorsMap.IsConnectorPresent(leftPos, transportConfig.PortType, leftSide.ToOpposite()))
                        {
                            if (conveyor.ConveyorRotation != ConveyorRotation.RotationLeft) BendConveyor(conveyor, ConveyorRotation.RotationLeft);
                        } 
                        else
                        {
                            // Right is the last choice; when none of the three sides match, the
                            // belt keeps whatever rotation it already has.
                            var rightSide = originalOrientation.Rotate(1);
                            var rightPos = originalPosition + rightSide.ToVector2Int();

                            if ((conveyorMap.TryGetValue(rightPos, out var rightConveyor)
                                 && transportConfig.IsCompatible(rightConveyor.TransportationConfig)
                                 && rightConveyor.Structure.Orientation == rightSide)
                                || connectorsMap.IsConnectorPresent(rightPos, transportConfig.PortType, rightSide.ToOpposite()))
                            {
                                if (conveyor.ConveyorRotation != ConveyorRotation.RotationRight) BendConveyor(conveyor, ConveyorRotation.RotationRight);
                            }
                        }
                    }
                }
                
                conveyorMap.Clear();
            }

           
        }

        private void OnStructureAdded(TransportingStructure structure)
        {
            // Indexer assignment replaces any existing entry for the same structure; the
            // subscription is also added to CompositeDisposable alongside the system's other
            // subscriptions.
            _subscriptions[structure] = structure.OnStructureRepositionedCommand
                .Subscribe(_ => _needRecalculation = true)
                .AddTo(CompositeDisposable);
            // A new structure can change neighbouring bends, so a pass is requested at once rather
            // than waiting for its first reposition.
            _needRecalculation = true;
        }

        private void OnStructureRemoved(TransportingStructure structure)
        {
            // The entry and its subscription in the composite go with the structure; Remove also
            // disposes the subscription.
            if (_subscriptions.Remove(structure, out var disposable)) CompositeDisposable.Remove(disposable);
            // A removed structure can leave a neighbour with nothing ahead or to the side, so
            // bends are recomputed.
            _needRecalculation = true;
        }
        
        /// <summary>
        /// Swaps the belt's view for one built with the new rotation. The old view is disposed
        /// first, then a conveyor view is built for PortType.Default or a pipe view otherwise. The
        /// new view is parented to the structure transform and given the construction look for
        /// modular structures.
        /// </summary>
        private void BendConveyor(ConveyorBeltEntity conveyor, ConveyorRotation rotation)
        {
            conveyor.ConveyorRotation = rotation;
            conveyor.Structure.StructureView.Dispose();
            IStructureView newConveyorView = conveyor.TransportationConfig.PortType == PortType.Default 
                ? _viewBuilder.BuildConveyorView(conveyor.Structure, rotation) 
                : _viewBuilder.BuildPipeView(conveyor.Structure, rotation);
            conveyor.Structure.StructureView = newConveyorView;
            newConveyorView.SetParent(conveyor.Structure.Transform);
            if (conveyor.Structure is ModularStructure modularStructure)  
                _changeAppearanceCommand.SetConstructionView(conveyor.Structure, modularStructure.IsConstructed);
            // Raises the structure's reposition command after the swap. For a structure this
            // system subscribed to in OnStructureAdded, that sets the flag again; the following
            // pass then finds the rotation already matching and does not rebuild.
            conveyor.Structure.OnStructureRepositionedCommand.Execute();
        }
    }
}
