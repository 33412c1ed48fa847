using Services;
using Zenject;

namespace Game
{
    /// <summary>
    /// Zenject installer for the project context: binds the asset provider and the sprite registry,
    /// then loads the asset catalog. UIServiceInstaller.Prepare waits for that load, so the scene's
    /// pools load only after it.
    /// </summary>
    public class ProjectInstaller : MonoInstaller<ProjectInstaller>
    {
        public override async void InstallBindings()
        {
            Container.Bind<IAssetProvider>().To<AssetProvider>().FromNewComponentOnNewGameObject().AsSingle();
            Container.Bind<ISpriteAssetManager>().To<SpriteAssetManager>().AsSingle();
            await Container.Resolve<IAssetProvider>().Init();
        }
    }
}
