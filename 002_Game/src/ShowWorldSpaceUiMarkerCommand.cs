/*
 * Places a UI marker that tracks a world-space point on screen and returns a handle that removes
 * it. Each call builds a UIMarkerController for the point and notifies it whenever the camera or
 * the camera container moves. It fills the marker protocol with the markers window's host, the
 * controller's screen position and size, an alpha and a dispose command. It then asks the view
 * factory to create the marker. The public methods are called directly, and the class overrides no
 * Do step.
 */
using System;
using CommandService;
using Cysharp.Threading.Tasks;
using EntityService;
using Game.UI;
using UIService;
using UniRx;
using UnityEngine;
using Zenject;

namespace Game
{
    public class ShowWorldSpaceUiMarkerCommand : Command
    {
        public override string Id => nameof(ShowWorldSpaceUiMarkerCommand);

        private readonly ICommandStorage _commandStorage;
        private readonly IUIService _uiService;
        private readonly EntityStorage _entityStorage;
        private readonly UIWorldSpaceMarkerCellView.Factory _markersFactory;

        public ShowWorldSpaceUiMarkerCommand(
            ICommandStorage commandStorage,
            EntityStorage entityStorage,
            UIWorldSpaceMarkerCellView.Factory markersFactory,
            IUIService uiService)
        {
            _commandStorage = commandStorage;
            _entityStorage = entityStorage;
            _markersFactory = markersFactory;
            _uiService = uiService;
        }

        /// <returns>Объект, который при вызове Dispose удалит объект UI элемента с экрана</returns>
        public IDisposable ShowSignAtPoint(Vector3 worldPos, Sprite icon, MarkerResizeSettings markerResizeSettings, float alpha = 1.0f)
        {
            // Simple form: the single icon goes into the background slot, and no foreground is
            // set.
            var protocol = new WorldSpaceUiMarkerProtocol
            {
                BackgroundIcon = icon
            };

            return ShowSignAtPoint(protocol, worldPos, markerResizeSettings, alpha);
        }

        /// <returns>Объект, который при вызове Dispose удалит объект UI элемента с экрана</returns>
        public IDisposable ShowComplexSignAtPoint(Vector3 worldPos, Sprite icon, Sprite background, float iconSizeCf, MarkerResizeSettings markerResizeSettings)
        {
            // Two-layer form: the background sprite fills the back, the icon sits in front scaled
            // by iconSizeCf, and alpha stays at its default of 1.
            var protocol = new WorldSpaceUiMarkerProtocol
            {
                BackgroundIcon = background,
                ForegroundIcon = icon,
                ForegroundIconSizeCf = iconSizeCf
            };

            return ShowSignAtPoint(protocol, worldPos, markerResizeSettings);
        }

        /// <returns>Объект, который при вызове Dispose удалит объект UI элемента с экрана</returns>
        public IDisposable ShowSignAtPoint(WorldSpaceUiMarkerProtocol rawProtocol, Vector3 worldPos, MarkerResizeSettings markerResizeSettings, float alpha = 1.0f)
        {
            // Everything created here is tied to this composite, which disposes its items in the
            // order they were added. It first runs the dispose command, which the view holds as
            // its DisposeAction, then disposes that command, the controller and both camera
            // subscriptions.
            var compositeDisposable = new CompositeDisposable();
            var cameraEntity = _entityStorage.GetSingleByType<CameraEntity>();
            var gameMarkersWindow = _uiService.Get<UIGameMarkersWindow>();
            var disposeCommand = new ReactiveCommand();
            
            compositeDisposable.Add(Disposable.Create(() =>
            {
                disposeCommand.Execute();
                disposeCommand.Dispose();
            }));
            
            var markerController = new UIMarkerController(cameraEntity, worldPos, markerResizeSettings);
            markerController.AddTo(compositeDisposable);
            
            // The camera's own position and its container's position are watched separately, so a
            // change to either one notifies the controller.
            cameraEntity.CameraPositionProperty.Subscribe(_ => markerController.OnCameraPositionChanged()).AddTo(compositeDisposable);
            cameraEntity.CameraContainerPositionProperty.Subscribe(_ => markerController.OnCameraPositionChanged()).AddTo(compositeDisposable);

            // Fills in the caller's protocol here, overwriting any Parent, screen position, size,
            // dispose action or alpha it already had.
            rawProtocol.Parent = gameMarkersWindow.Host;
            rawProtocol.ScreenPositionProperty = markerController.ScreenPositionProperty;
            rawProtocol.SizeProperty = markerController.SizeProperty;
            rawProtocol.DisposeAction = disposeCommand;
            rawProtocol.Alpha = alpha;
            
            _markersFactory.Create(rawProtocol);

            return compositeDisposable;
        }
    }
}
