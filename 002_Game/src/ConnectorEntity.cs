/*
 * Immutable entity that pairs two cells with a ConnectorInOutType. Each instance gets a new random
 * GUID string when it is constructed, so two connectors over the same pair of cells still have
 * different identities.
 */
using EntityService;
using System.Collections.Generic;

namespace Game
{
    public class ConnectorEntity : IEntity
    {
        public string Guid => _guid;


        public readonly KeyValuePair<CellData, CellData> ConnectedCells;
        public readonly ConnectorInOutType ConnectorInOutType;

        private readonly string _guid;

        public ConnectorEntity(KeyValuePair<CellData, CellData> connectedCells, ConnectorInOutType connectorInOutType)
        {
            _guid = System.Guid.NewGuid().ToString();

            ConnectedCells = connectedCells;
            ConnectorInOutType = connectorInOutType;
        }
    }
}
