/*
 * Turns a screen point into a grid cell. It casts a camera ray onto the horizontal plane at world
 * height 0 and passes the hit point to DefineGridCoordinatesCommand.
 */
using CommandService;
using EntityService;
using UnityEngine;

namespace Game
{
    public class CastClickRayCommand : Command
    {
        private readonly ICommandStorage _commandStorage;
        private readonly EntityStorage _entityStorage;
        public override string Id => "CastClickRayCommand";
        
        /// <summary>
        /// A plane with an upward normal and a distance of 0 is the world plane y = 0.
        /// </summary>
        private readonly Plane _groundPlane = new Plane(Vector3.up, 0);

        public CastClickRayCommand(ICommandStorage commandStorage, EntityStorage entityStorage)
        {
            _commandStorage = commandStorage;
            _entityStorage = entityStorage;
        }
        
        
        /// <summary>
        /// This overload looks up the grid command and the scene entity on every call. Callers that
        /// run often can use the other overload and pass them in.
        /// </summary>
        public bool ScreenPointToGridPos(Vector2 screenPos, out Vector2Int gridPos)
        {
            var command = _commandStorage.Get<DefineGridCoordinatesCommand>();
            var sceneEntity = _entityStorage.GetSingleByType<SceneLocationEntity>();
            return ScreenPointToGridPos(screenPos, command, sceneEntity, out gridPos);
        }
        public bool ScreenPointToGridPos(Vector2 screenPos, DefineGridCoordinatesCommand defineGridCommand, SceneLocationEntity sceneEntity, out Vector2Int gridPos)
        {
            Ray ray = Camera.main.ScreenPointToRay(screenPos);
            // Plane.Raycast returns false when the ray is parallel to the plane or meets it behind
            // the camera. In that case gridPos is (0,0), so callers must check the return value.
            if (_groundPlane.Raycast(ray, out var distance))
            {
                Vector3 worldPosition = ray.GetPoint(distance);
                gridPos = defineGridCommand.WorldToGridPosition(in sceneEntity, worldPosition);
                return true;
            }
        
            gridPos = default;
            return false;
        }
    }
}
