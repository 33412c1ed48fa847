/*
 * Creates conveyor belt entities for a transporting structure and keeps each belt's transport
 * track in step with where the structure sits. Build starts the belt with an empty straight track.
 * It then subscribes so that every reposition of the structure rebuilds the track through
 * UpdateConveyorTrack. The belt, that subscription and, unless the protocol opts out, its entry in
 * the shared conveyor list are all tied to lifecycle objects, so they end with the structure or
 * the belt.
 */
using CommandService;
using EntityService;
using UniRx;
using UnityEngine;

namespace Game
{
    public class ConveyorBeltBuilder
    {
        private readonly ICommandStorage _commandStorage;
        private readonly EntityStorage _entityStorage;

        private const float ConveyorItemYPos = 1f;
        
        public ConveyorBeltBuilder(ICommandStorage commandStorage, EntityStorage entityStorage)
        {
            _commandStorage = commandStorage;
            _entityStorage = entityStorage;
        }
        
        public ConveyorBeltEntity Build(ConstructionProtocol protocol)
        {
            var structure = protocol.Structure;
            var conveyorBelt = new ConveyorBeltEntity(
                structure,
                protocol.PortConfig,
                protocol.HideItemsOnConveyor);

            // This track has no endpoints; real positions appear only after the first reposition
            // event.
            conveyorBelt.TransportationTrack = new LinearTransportationTrack();

            structure.OnStructureRepositionedCommand
                .Subscribe(_ => UpdateConveyorTrack(conveyorBelt))
                .AddTo(structure.LifecycleObject);
            
            conveyorBelt.AddTo(structure.LifecycleObject);
            
            if (!protocol.DontAddToConveyorsList)
                _entityStorage.GetSingleByType<EntitiesList<ConveyorBeltEntity>>().AddElement(conveyorBelt)
                    .AddTo(conveyorBelt.LifecycleObject);
            
            return conveyorBelt;
        }

        /// <summary>
        /// Track endpoints lie one unit either side of the cell centre, lifted by ConveyorItemYPos
        /// so items ride above the belt. With orientation vector v and raised centre c, the start
        /// is c - v and a straight track ends at c + v.
        /// </summary>
        void UpdateConveyorTrack(ConveyorBeltEntity conveyor)
        {
            var sceneLocation = _entityStorage.GetSingleByType<SceneLocationEntity>();

            var defineGridCoordinatesCommand = _commandStorage.Get<DefineGridCoordinatesCommand>();
            var centerPos = defineGridCoordinatesCommand.GridToWorldPosition(in sceneLocation, conveyor.WorldGridPos);
            centerPos.y += ConveyorItemYPos;

            const float positionStep = 1f;

            var trackStartPos = centerPos - positionStep * conveyor.Structure.Orientation.ToVector();

            // For turns, CircleCenter is trackStartPos + v, which equals the raised centre c. The
            // end lies one unit along the orientation from Rotate() for right turns and from
            // Rotate(-1) for left turns.
            switch (conveyor.ConveyorRotation)
            {
                case ConveyorRotation.RotationRight:
                {
                    var endOrientation = conveyor.Structure.Orientation.Rotate();
                    var endVector = endOrientation.ToVector();

                    conveyor.TransportationTrack = new CurvedTurnTrack
                    {
                        StartPos = trackStartPos,
                        EndPos = centerPos + positionStep * endVector,
                        CircleCenter = trackStartPos + positionStep * conveyor.Structure.Orientation.ToVector(),
                    };
                    break;
                }

                case ConveyorRotation.RotationLeft:
                {
                    var endOrientation = conveyor.Structure.Orientation.Rotate(-1);
                    var endVector = endOrientation.ToVector();

                    conveyor.TransportationTrack = new CurvedTurnTrack
                    {
                        StartPos = trackStartPos,
                        EndPos = centerPos + positionStep * endVector,
                        CircleCenter = trackStartPos + positionStep * conveyor.Structure.Orientation.ToVector(),
                    };
                    break;
                }

                default:
                {
                    conveyor.TransportationTrack = new LinearTransportationTrack
                    {
                        StartPos = trackStartPos,
                        EndPos = centerPos + positionStep * conveyor.Structure.Orientation.ToVector(),
                    };
                    break;
                }
            }
        }


        /// <summary>
        /// Options for Build: DontAddToConveyorsList keeps the belt out of the shared conveyor
        /// list, and HideItemsOnConveyor is passed straight to the entity.
        /// </summary>
        public struct ConstructionProtocol
        {
            public TransportingStructure Structure;
            public PortConfig PortConfig;
            public bool DontAddToConveyorsList;
            public bool HideItemsOnConveyor;
        }
    }
}
