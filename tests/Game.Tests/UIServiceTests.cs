/*
 * Tests UIService over a real AssetProvider component. Each test gets a service whose InitAsync
 * has run to the end, then shows, hides and gets windows and checks the instances, their activity,
 * their parents and the main screen's PlayClick stream. Listeners are counted by subscribing a
 * list to PlayClick and invoking the play button directly. The last test covers
 * UIServiceInstaller: Prepare waits on the project context's asset provider, and Install binds the
 * service only after that.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cysharp.Threading.Tasks;
using EntityService;
using Game.Structures.UI;
using Game.UserData;
using Services;
using StateMachineService;
using UIService;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class UIServiceTests
    {
        private readonly AssetProvider _assetProvider;
        private readonly UIService.UIService _service;

        public UIServiceTests()
        {
            EngineLoop.Reset();
            _assetProvider = new GameObject("AssetProvider").AddComponent<AssetProvider>();
            _service = new UIService.UIService(_assetProvider);
            // Waits here for InitAsync, so every test starts with the service's UI root in place.
            Frames.Await(_service.InitAsync());
        }

        [Fact]
        public void LoadStateSetsTheMusicVolumeOnTheRootsAudioSource()
        {
            // Each run uses an empty temporary folder as its persistent data path.
            Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
            PlayerPrefs.SetFloat("music_level", 0.5f);

            IState loadState = new LoadState(new SettingsData(), new EntityStorage(), _service);
            var broker = new SMTriggerBroker();
            var fired = new List<string>();
            broker.TriggerFired += trigger => fired.Add(trigger.Key);
            loadState.SetTriggerBroker(broker);

            loadState.Enter();

            // The expected volume is 0.17 times the saved level of 0.5, or 0.085, compared to 5
            // decimal places.
            Assert.Equal(0.17f * 0.5f, _service.GetUIRoot.AudioSource.volume, 5);
            Assert.NotNull(_service.GetUIRoot.GetComponentInChildren<Canvas>());
            // Enter fires main_trigger once, through the broker it was given.
            Assert.Equal(new[] { "main_trigger" }, fired);
        }

        [Fact]
        public void ShowTwiceGivesOneInstanceAndShowsOnce()
        {
            var first = _service.Show<UIMainScreenWindow>();
            var second = _service.Show<UIMainScreenWindow>();
            // Subscribed after both Show calls, so a single counted click shows that the second
            // Show added no second listener.
            var clicks = CountPlayClicks(first);

            PlayButton(first).onClick.Invoke();

            Assert.Same(first, second);
            Assert.True(first.gameObject.activeInHierarchy);
            Assert.Same(_service.GetUIRoot.Canvas.transform, first.transform.parent);
            Assert.Single(clicks);
        }

        [Fact]
        public void HideThenShowAgainAddsTheListenersOnce()
        {
            var window = _service.Show<UIMainScreenWindow>();
            var clicks = CountPlayClicks(window);

            Assert.Same(window, _service.Hide<UIMainScreenWindow>());
            // A second Hide on a window that is already hidden, after which the counted clicks
            // must stay at zero.
            _service.Hide<UIMainScreenWindow>();
            // While hidden, the button's click reaches no PlayClick listener.
            PlayButton(window).onClick.Invoke();
            Assert.Empty(clicks);
            Assert.False(window.gameObject.activeSelf);

            _service.Show<UIMainScreenWindow>();
            // After showing again the click counts once, so showing did not stack a second
            // listener on top of the one from the first Show.
            PlayButton(window).onClick.Invoke();
            Assert.Single(clicks);
        }

        [Fact]
        public void HidingAWindowByItselfLetsTheServiceShowItAgain()
        {
            var window = _service.Show<UIMainScreenWindow>();
            var hidden = 0;
            // The window hides itself without going through the service. The service's next Show
            // still activates it, and the callback ran once.
            window.Hide(() => hidden++);

            _service.Show<UIMainScreenWindow>();

            Assert.Equal(1, hidden);
            Assert.True(window.gameObject.activeSelf);
        }

        [Fact]
        public void GetReturnsTheInstanceWithoutShowingIt()
        {
            var window = _service.Get<UIMainScreenWindow>();

            // Get creates or returns the window but leaves it inactive.
            Assert.False(window.gameObject.activeSelf);
            Assert.Same(window, _service.Show<UIMainScreenWindow>());
        }

        [Fact]
        public void ShowWithAParentMovesTheWindowUnderIt()
        {
            var parent = new GameObject("Container").AddComponent<RectTransform>();
            // The parent sits under the root canvas so that the window is active in the hierarchy
            // once moved under it.
            parent.transform.SetParent(_service.GetUIRoot.Canvas.transform, false);

            var window = _service.Show<UIUrgentWorkWindow>(parent);

            Assert.Same(parent, window.transform.parent);
            Assert.True(window.gameObject.activeInHierarchy);
        }

        [Fact]
        public void PrepareWaitsForTheProjectAssetProviderThenInstallBindsTheService()
        {
            var project = new GameObject("ProjectContext");
            var assetProvider = project.AddComponent<AssetProvider>();
            project.AddComponent<Zenject.ProjectContext>();
            project.AddComponent<AssetProviderInstaller>();

            var prepare = UIServiceInstaller.Prepare();
            // After one step Prepare is still pending, because the asset provider has not run Init
            // yet.
            EngineLoop.Step();
            Assert.Equal(UniTaskStatus.Pending, prepare.Status);

            Frames.Await(assetProvider.Init());
            Frames.Await(prepare);
            var container = new Zenject.DiContainer();
            // Install is called only after Prepare has completed.
            UIServiceInstaller.Install(container);

            Assert.IsType<UIService.UIService>(container.Resolve<IUIService>());
        }

        private static Button PlayButton(UIMainScreenWindow window) =>
            window.GetComponentsInChildren<Button>(true).Single(button => button.name == "playButton");

        private static List<Unit> CountPlayClicks(UIMainScreenWindow window)
        {
            var clicks = new List<Unit>();
            window.PlayClick.Subscribe(clicks.Add);
            return clicks;
        }

        /// <summary>
        /// Binds the AssetProvider on the project object as IAssetProvider, which is what Prepare
        /// waits for.
        /// </summary>
        private class AssetProviderInstaller : Zenject.MonoInstaller
        {
            public override void InstallBindings() =>
                Container.Bind<IAssetProvider>().FromInstance(GetComponent<AssetProvider>()).AsSingle();
        }
    }
}
