/*
 * Holds inspector-set references and settings for the camera rig and exposes them read-only;
 * CameraEntity reads them on every move and zoom.
 */
using UnityEngine;

namespace Game
{
    public class CameraView : MonoBehaviour
    {
        [Header("General")] 
        [SerializeField] private bool useOrthographic;
        [SerializeField] private Camera targetCamera;
        [SerializeField] private Transform cameraContainer;
        
        /// <summary>
        /// Multiplies unscaled delta time in the container's per-frame lerp toward its target, so
        /// higher values close the gap faster.
        /// </summary>
        [SerializeField] private float movementSensitivity = 1f;

        [Header("Ortho Settings")]
        [SerializeField] private float zoomSpeed = 5f;
        /// <summary>
        /// Bounds for orthographicSize: scroll zoom clamps to them and SetZoom interpolates between
        /// them.
        /// </summary>
        [SerializeField] private float minOrthoSize = 2f;
        [SerializeField] private float maxOrthoSize = 20f;
        
        
        [Header("Zoom Settings")]
        [SerializeField] private bool changePositionOnZoom;
        
        [Header("Perspercitve Settings")]
        [SerializeField] private float zoomSpeedPerspective;
        
        /// <summary>
        /// Bounds for the camera's local z in perspective mode, clamped by scroll zoom and
        /// interpolated by SetZoom.
        /// </summary>
        [SerializeField] private float minPerspectiveZoom;
        [SerializeField] private float maxPerspectiveZoom;
        
        
        [Header("Target Settings")] 
        [SerializeField] private float distanceToTarget;
        
        [Header("Keyboard Settings")] 
        [SerializeField] private float moveSpeed;
        
        [Header("Trackinng offsets")]
        [SerializeField] private Vector3 unitTrackOffset;

        public Camera Camera => targetCamera;
        public Transform CameraContainer => cameraContainer;
        public float MovementSensitivity => movementSensitivity;
        public float ZoomSpeed => zoomSpeed;
        public float MinOrthoSize => minOrthoSize;
        public float MaxOrthoSize => maxOrthoSize;
        public bool ChangePositionOnZoom => changePositionOnZoom;
        public bool UseOrthographic => useOrthographic;
        public float ZoomSpeedPerspective => zoomSpeedPerspective;
        public float MinPerspectiveZoom => minPerspectiveZoom;
        public float MaxPerspectiveZoom => maxPerspectiveZoom;
        public float DistanceToTarget => distanceToTarget;
        public float MoveSpeed => moveSpeed;
        public Vector3 UnitTrackOffset => unitTrackOffset;
    }
}
