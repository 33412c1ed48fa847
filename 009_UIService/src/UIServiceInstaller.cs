using Cysharp.Threading.Tasks;
using Services;
using Zenject;

namespace UIService
{
    /// <summary>
    /// The window prefabs come through the project-wide asset provider, so Prepare waits until it
    /// has finished its Init before the service is bound.
    /// </summary>
    public static class UIServiceInstaller
    {
        private static IAssetProvider _assetProvider;

        public static async UniTask Prepare()
        {
            _assetProvider = ProjectContext.Instance.Container.Resolve<IAssetProvider>();
            await _assetProvider.IsComplete.Task;
        }

        public static void Install(DiContainer container)
        {
            container.Bind<IUIService>().FromInstance(new UIService(_assetProvider)).AsSingle();
        }
    }
}
