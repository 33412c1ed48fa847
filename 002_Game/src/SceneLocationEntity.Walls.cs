using UnityEngine;

namespace Game
{
    public partial class SceneLocationEntity
    {
        /// <summary>
        /// The grid and world coordinates of a cell, and whether it is free to build on.
        /// </summary>
        public CellData GetCellData(Vector2Int gridPos, bool center = false) {
            return new CellData {
                GridPos = gridPos,
                WorldPos = _coordinatesDefineCommand.GridToWorldPosition(this, gridPos, center),
                IsBuildingAvailable = IsCellAvailableForBuilding(gridPos)
            };
        }

        /// <summary>
        /// Four walls along the edges of the floor, on the obstacle layer that the path graph avoids.
        /// </summary>
        private void ConstructWalls() {
            var width = (FieldSize.x + 1) * CellSize.x;
            var depth = (FieldSize.y + 1) * CellSize.y;
            ConstructWall(new Vector3(0, 1, depth * 0.5f), new Vector3(width, 2, 0.2f));
            ConstructWall(new Vector3(0, 1, -depth * 0.5f), new Vector3(width, 2, 0.2f));
            ConstructWall(new Vector3(width * 0.5f, 1, 0), new Vector3(0.2f, 2, depth));
            ConstructWall(new Vector3(-width * 0.5f, 1, 0), new Vector3(0.2f, 2, depth));
        }

        private void ConstructWall(Vector3 position, Vector3 scale) {
            var wall = GameObject.CreatePrimitive(PrimitiveType.Cube);
            wall.name = "wall";
            wall.layer = LayerMask.NameToLayer("Obstacle");
            wall.transform.SetParent(Container, false);
            wall.transform.localScale = scale;
            wall.transform.position = position;
        }
    }
}
