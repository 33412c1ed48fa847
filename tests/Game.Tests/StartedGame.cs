using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Cysharp.Threading.Tasks;
using Example;
using Game;
using UIService;
using UniRx;
using UnityEngine;
using UnityEngine.LowLevel;
using UnityEngine.UI;
using Zenject;

namespace Game.Tests
{
    /// <summary>
    /// The game booted exactly as the start boots it (example/GameScene), run to its main screen; Play then goes on
    /// into gameplay as a click on the Play button would.
    /// </summary>
    public class StartedGame
    {
        public DiContainer Container { get; private set; }

        /// <summary>Boots the scene, with what <paramref name="placeInScene"/> adds to it before its contexts wake.</summary>
        public static StartedGame Boot(System.Action placeInScene = null)
        {
            NewProcess();
            Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
            placeInScene?.Invoke();
            GameScene.Create();
            var game = new StartedGame { Container = Object.FindObjectOfType<SceneContext>().Container };
            Frames.Until(() => Object.FindObjectOfType<UIMainScreenWindow>() != null, 2000);
            return game;
        }

        public T Resolve<T>() => Container.Resolve<T>();

        /// <summary>
        /// What a new run of the game starts without: the engine's objects, the awaits still pending in UniTask's
        /// runners, the subscribers of the static MessageBroker, and UniRx's dispatcher of the last run.
        /// </summary>
        private static void NewProcess()
        {
            EngineLoop.Reset();
            var playerLoop = PlayerLoop.GetCurrentPlayerLoop();
            PlayerLoopHelper.Initialize(ref playerLoop);
            var notifiers = typeof(MessageBroker).GetField("notifiers", BindingFlags.Instance | BindingFlags.NonPublic);
            ((IDictionary)notifiers.GetValue(MessageBroker.Default)).Clear();
            typeof(MainThreadDispatcher).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            typeof(MainThreadDispatcher).GetField("initialized", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        }

        /// <summary>Clicks Play and runs frames until the HUD of the gameplay is up.</summary>
        public void Play()
        {
            var mainScreen = Resolve<IUIService>().Get<UIMainScreenWindow>();
            mainScreen.GetComponentsInChildren<Button>().First(button => button.name == "playButton").onClick.Invoke();
            Frames.Until(() => Object.FindObjectOfType<UIGameHudWindow>() != null, 2000);
        }
    }
}
