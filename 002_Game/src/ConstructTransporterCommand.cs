/*
 * Places conveyor-like structures through CreateStructureCommand, either as one cell or as a chain
 * of cells. Before placing, it tries to turn them so that they take items from an adjacent
 * outputting connector. Both entry points look up the structure's connector type, and only when
 * one exists do they fetch ConnectorsMapEntity and probe orientations with
 * TryGetMoreSuitableOrientation, which reads that cached entity. A line is reversed when either
 * end finds its feeder in the opposite direction, and the reversal also shifts where the inner
 * cells change orientation.
 */
using System.Collections.Generic;
using CommandService;
using EntityService;
using Game.Systems;
using UnityEngine;

namespace Game
{
    public class ConstructTransporterCommand : Command
    {
        private readonly EntityStorage _entityStorage;
        private readonly ICommandStorage _commandStorage;
        /// <summary>
        /// Set by each build call before probing; TryGetMoreSuitableOrientation reads it and must
        /// only run after that assignment.
        /// </summary>
        private ConnectorsMapEntity _connectorsMapEntity;

        public override string Id => "ConstructTransporterCommand";

        private CreateStructureCommand CreateStructureCommand => _commandStorage.Get<CreateStructureCommand>();

        public ConstructTransporterCommand(EntityStorage entityStorage, ICommandStorage commandStorage)
        {
            _entityStorage = entityStorage;
            _commandStorage = commandStorage;
        }

        public void BuildOneCellTransporter(string transporterId, Vector2Int gridPos, CellSide orientation)
        {
            // Types without a connector type skip probing and are built with the orientation as
            // given.
            if (StructureHelper.TryGetStructureConnectorType(transporterId, out PortType connectorType))
            {
                _connectorsMapEntity = _entityStorage.GetSingleByType<ConnectorsMapEntity>();

                if (TryGetMoreSuitableOrientation(gridPos, connectorType, orientation, out CellSide newOrientation))
                {
                    orientation = newOrientation;
                }
            }

            CreateStructureCommand.Execute(new CreateStructureCommand.StructureCreatingProtocol()
            {
                ModelId = transporterId,
                InitialCellPos = gridPos,
                Orientation = orientation
            });
        }

        /// <summary>
        /// Builds a chain along the given cells: the first cell uses the start orientation, the
        /// last the end orientation, and the inner cells switch from start to end at
        /// orientationChangeIndex. cells must hold at least one entry, since cells[0] is read
        /// unguarded.
        /// </summary>
        public void BuildTransportersLine(
            string transporterId,
            Vector2Int startPos, Vector2Int endPos,
            CellSide startOrientation, CellSide endOrientation,
            int orientationChangeIndex,
            IReadOnlyList<CellData> cells)
        {
            CellSide initStartOrientation = startOrientation;
            CellSide initEndOrientation = endOrientation;
            // Flips each time an end is turned fully around. Two flips cancel out, so a line whose
            // ends both reverse keeps its orientation-change index.
            bool frontAndBackReversed = false;

            if (StructureHelper.TryGetStructureConnectorType(transporterId, out PortType connectorType))
            {
                _connectorsMapEntity = _entityStorage.GetSingleByType<ConnectorsMapEntity>();

                // A start side that is only rotated changes just the first cell. A fully opposite
                // one reverses both directions for the whole line.
                if (TryGetMoreSuitableOrientation(startPos, connectorType, startOrientation, out CellSide newStartOrientation))
                {
                    initStartOrientation = newStartOrientation;
                    if (newStartOrientation == startOrientation.ToOpposite())
                    {
                        startOrientation = newStartOrientation;
                        endOrientation = endOrientation.ToOpposite();
                        initEndOrientation = endOrientation;
                        frontAndBackReversed = !frontAndBackReversed;
                    }
                }

                // Checked against the end orientation as possibly already reversed above, with the
                // same rule: a sideways result changes only the last cell, and an opposite one
                // flips the line again.
                if (TryGetMoreSuitableOrientation(endPos, connectorType, endOrientation, out CellSide newEndOrientation))
                {
                    initEndOrientation = newEndOrientation;
                    if (newEndOrientation == endOrientation.ToOpposite())
                    {
                        startOrientation = startOrientation.ToOpposite();
                        initStartOrientation = startOrientation;
                        endOrientation = newEndOrientation;
                        frontAndBackReversed = !frontAndBackReversed;
                    }
                }

            }

            CreateStructureCommand createCommand = CreateStructureCommand;
            int count = cells.Count;

            // Probing uses startPos and endPos, while creation positions come from cells; every
            // created cell carries the full chain length.
            createCommand.Execute(new CreateStructureCommand.StructureCreatingProtocol()
            {
                ModelId = transporterId,
                InitialCellPos = cells[0].GridPos,
                Orientation = initStartOrientation,
                IsChained = true,
                ChainedCount = count
            });

            // Example: with 5 cells and index 3, cells 1 and 2 get the start orientation and cell
            // 3 the end one; after a single reversal the index is 2, so only cell 1 keeps the
            // start orientation.
            if (frontAndBackReversed) orientationChangeIndex--;

            // One- and two-cell lines have no inner cells; their cells are covered by the first and
            // last Execute calls, the last only when it is another cell.
            if (count > 2)
            {
                for (int i = 1; i < count - 1; i++)
                {
                    CellSide orientation = i < orientationChangeIndex
                        ? startOrientation
                        : endOrientation;

                    createCommand.Execute(new CreateStructureCommand.StructureCreatingProtocol()
                    {
                        ModelId = transporterId,
                        InitialCellPos = cells[i].GridPos,
                        Orientation = orientation,
                        IsChained = true,
                        ChainedCount = count
                    });
                }
            }

            if (count > 1)
            {
                createCommand.Execute(new CreateStructureCommand.StructureCreatingProtocol()
                {
                    ModelId = transporterId,
                    InitialCellPos = cells[count - 1].GridPos,
                    Orientation = initEndOrientation,
                    IsChained = true,
                    ChainedCount = count
                });
            }
        }

        private bool TryGetMoreSuitableOrientation(Vector2Int gridPos, PortType portType, CellSide initOrientation, out CellSide newOrientation)
        {
            // Tries initOrientation rotated by 0 to 3 steps. A side fits when the cell at gridPos
            // minus that side's vector has a connector of this port type on that side whose
            // connection type is Out. If none fits, it returns false and echoes the requested
            // side.
            for (int i = 0; i < 4; i++)
            {
                CellSide cellSide = initOrientation.Rotate(i);

                if (!_connectorsMapEntity.TryGetConnector(gridPos - cellSide.ToVector2Int(), portType, cellSide, out PortConnectionType connectionType)
                    || connectionType != PortConnectionType.Out) continue;

                newOrientation = cellSide;
                return true;
            }

            newOrientation = initOrientation;

            return false;
        }
    }
}
