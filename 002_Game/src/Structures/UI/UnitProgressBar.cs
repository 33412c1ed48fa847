/*
 * Shows progress by setting the fill of a serialized Image; Unity clamps fillAmount to 0..1.
 * Zenject calls Construct to take the camera from the single camera entity.
 */
using Zenject;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Structures.UI
{
    public class UnitProgressBar : MonoBehaviour
    {
        [SerializeField] private Image _image;
        private IMemoryPool _pool;
        private Camera _camera;
        private Vector3 _position;

        [Inject]
        public void Construct(EntityService.EntityStorage entityStorage)
        {
            _camera = entityStorage.GetSingleByType<CameraEntity>().Camera;
        }

        public void SetFillAmount(float amount)
        {
            _image.fillAmount = amount;
        }
    }
}
