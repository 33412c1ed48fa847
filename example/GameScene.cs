using System.Reflection;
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
            cameraContainer.transform.localRotation = Quaternion.Euler(45, 0, 0);
            var camera = new GameObject("targetCamera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            camera.transform.SetParent(cameraContainer.transform, false);
            // The container is pitched, so the camera's local z runs along its view: 28.28 back from the point it looks
            // at (20 up, 20 back), and the perspective zoom moves it between its limits, 40 and 10 from that point.
            camera.transform.localPosition = new Vector3(0, 0, -28.28f);
            Serialize(cameraView.GetComponent<CameraView>(), ("movementSensitivity", 6f), ("zoomSpeedPerspective", 2f),
                ("minPerspectiveZoom", -40f), ("maxPerspectiveZoom", -10f), ("moveSpeed", 20f));

            var loaderCanvas = new GameObject("LoaderCanvas");
            Object.Instantiate(Resources.Load<GameObject>("UILoaderWindow"), loaderCanvas.transform).tag = "UILoaderWindow";
            var idleRoom = Object.Instantiate(Resources.Load<GameObject>("IdleRoom"));
            idleRoom.tag = "IdleRoom";
            idleRoom.transform.position = new Vector3(-40, 0, -40);
            var exit = new GameObject("exitPosition");
            exit.transform.SetParent(idleRoom.transform, false);
            exit.transform.localPosition = new Vector3(-10, 0, 0);

            new GameObject("EventSystem").AddComponent<EventSystem>();

            var project = new GameObject("ProjectContext");
            project.AddComponent<ProjectInstaller>();
            project.AddComponent<ProjectContext>();

            var scene = new GameObject("SceneContext");
            scene.AddComponent<AppInstaller>();
            scene.AddComponent<SceneContext>();
        }

        /// <summary>Sets a component's serialized fields to the values that the scene holds for them.</summary>
        private static void Serialize(Object component, params (string Field, object Value)[] values)
        {
            foreach (var (field, value) in values)
                component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);
        }
    }
}
