/*
 * Turns one fixed world position into a screen position and a size scaled by distance. Both are
 * recomputed only when OnCameraPositionChanged is called and are published through two reactive
 * properties for views to follow.
 */
using System;
using UniRx;
using UnityEngine;

namespace Game.UI
{
    public class UIMarkerController : IDisposable
    {
        /// <summary>
        /// Both properties are owned here and disposed in Dispose.
        /// </summary>
        public readonly Vector2ReactiveProperty ScreenPositionProperty = new();
        public readonly Vector2ReactiveProperty SizeProperty = new();
        private readonly CameraEntity _camera;
        private readonly Vector3 _markerPosition;
        private MarkerResizeSettings _resizeSettings;

        public UIMarkerController(CameraEntity camera, Vector3 markerPosition, MarkerResizeSettings resizeSettings)
        {
            _camera = camera;
            _markerPosition = markerPosition;
            _resizeSettings = resizeSettings;
        }

        public void Dispose()
        {
            ScreenPositionProperty.Dispose();
            SizeProperty.Dispose();
        }

        public void OnCameraPositionChanged()
        {
            var cameraPosition = _camera.CameraPositionProperty.Value;
            // Clamping keeps the distance inside the settings range, so the normalized value stays
            // between 0 and 1 and the size stays between MinMarkerSize and MaxMarkerSize.
            var magnitude =
                Mathf.Clamp((cameraPosition - _markerPosition).magnitude, _resizeSettings.MinMarkerDistance, _resizeSettings.MaxMarkerDistance);
            // With Min 10 and Max 50: distance 30 gives 1 - 20/40 = 0.5, distance 10 gives 1, and
            // distance 50 gives 0. Closer markers are larger.
            var normalizedDistance =
                1 - (magnitude - _resizeSettings.MinMarkerDistance) / (_resizeSettings.MaxMarkerDistance - _resizeSettings.MinMarkerDistance);
            SizeProperty.Value = Vector2.Lerp(_resizeSettings.MinMarkerSize, _resizeSettings.MaxMarkerSize, normalizedDistance);
            // WorldToScreenPoint returns a Vector3, and its z is dropped when it is stored in the
            // Vector2 property.
            ScreenPositionProperty.Value = _camera.Camera.WorldToScreenPoint(_markerPosition);
        }
    }
}
