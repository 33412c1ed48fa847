// Replacement for Zenject's installers, ProjectContext and SceneContext: a context installs its MonoInstallers into its container, and the scene's injects the scene's MonoBehaviours.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenject
{
    public abstract class MonoInstaller : MonoBehaviour
    {
        protected DiContainer Container { get; private set; }

        internal void Install(DiContainer container)
        {
            Container = container;
            container.Inject(this);
            InstallBindings();
        }

        public virtual void InstallBindings()
        {
        }
    }

    public abstract class MonoInstaller<TDerived> : MonoInstaller where TDerived : MonoInstaller<TDerived>
    {
    }

    public abstract class Context : MonoBehaviour
    {
        public DiContainer Container { get; protected set; }

        /// <summary>Installs the MonoInstallers on the context's own object.</summary>
        protected void InstallInstallers()
        {
            Container.IsInstalling = true;
            foreach (var installer in GetComponents<MonoInstaller>())
                installer.Install(Container);
            Container.ResolveNonLazy();
        }
    }

    public class ProjectContext : Context
    {
        private static ProjectContext _instance;

        /// <summary>The scene's ProjectContext (or a new one), installed on first use.</summary>
        public static ProjectContext Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<ProjectContext>() ?? new GameObject("ProjectContext").AddComponent<ProjectContext>();
                    _instance.Container = new DiContainer();
                    _instance.InstallInstallers();
                }
                return _instance;
            }
        }
    }

    /// <summary>
    /// Installs its installers into a container under the project's when it wakes, as a scene starts, then injects the
    /// MonoBehaviours that the scene held (inactive ones too; not the contexts and installers, which are injected apart).
    /// </summary>
    public class SceneContext : Context
    {
        private void Awake()
        {
            var sceneBehaviours = EngineLoop.GameObjects.Where(go => !go.transform.root.gameObject.IsAsset)
                .SelectMany(go => go.GetComponents<MonoBehaviour>()).Where(behaviour => !(behaviour is Context || behaviour is MonoInstaller)).ToArray();
            Container = new DiContainer(ProjectContext.Instance.Container);
            InstallInstallers();
            foreach (var behaviour in sceneBehaviours)
                Container.Inject(behaviour);
        }
    }
}
