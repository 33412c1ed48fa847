/*
 * Billboards a unit's world-space canvas toward the camera each frame, after other updates have
 * run.
 */
using EntityService;
using UnityEngine;
using Zenject;

namespace Game.Units
{
    public class UnitViewCanvas : MonoBehaviour
    {
        private Camera _camera;

        [Inject]
        public void Construct(EntityStorage entityStorage)
        {
            _camera = entityStorage.GetSingleByType<CameraEntity>().Camera;
        }

        private void LateUpdate()
        {
            // The canvas takes on the camera's forward and up directions, so it lies parallel to
            // the screen rather than pointing at the camera's position.
            transform.LookAt(transform.position + _camera.transform.rotation * Vector3.forward,
                _camera.transform.rotation * Vector3.up);
        }
    }
}
