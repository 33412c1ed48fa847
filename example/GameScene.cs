using Game;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace Example
{
    /// <summary>
    /// The game scene as Unity would load it: the root objects that the code finds by tag or type, then the two
    /// contexts, whose installers run as they wake. Objects come from the scene entries of the asset catalog, so
    /// their serialized fields are wired to the children named like them.
    /// </summary>
    public static class GameScene
    {
        public static void Create()
        {
            EngineLoop.Start();

            var cameraView = Object.Instantiate(Resources.Load<GameObject>("CameraView"));
            var cameraContainer = new GameObject("cameraContainer");
            cameraContainer.transform.SetParent(cameraView.transform, false);
            var camera = new GameObject("targetCamera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            camera.transform.SetParent(cameraContainer.transform, false);
            camera.transform.localPosition = new Vector3(0, 20, -20);
            camera.transform.localRotation = Quaternion.Euler(45, 0, 0);

            var loaderCanvas = new GameObject("LoaderCanvas");
            Object.Instantiate(Resources.Load<GameObject>("UILoaderWindow"), loaderCanvas.transform).tag = "UILoaderWindow";
            var idleRoom = Object.Instantiate(Resources.Load<GameObject>("IdleRoom"));
            idleRoom.tag = "IdleRoom";
            idleRoom.transform.position = new Vector3(-40, 0, -40);

            new GameObject("EventSystem").AddComponent<EventSystem>();

            var project = new GameObject("ProjectContext");
            project.AddComponent<ProjectInstaller>();
            project.AddComponent<ProjectContext>();

            var scene = new GameObject("SceneContext");
            scene.AddComponent<AppInstaller>();
            scene.AddComponent<SceneContext>();
        }
    }
}
