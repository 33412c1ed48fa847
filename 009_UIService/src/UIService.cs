using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Services;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UIService
{
    /// <summary>
    /// Window prefabs are addressed by their class name; each is instantiated once, hidden, under
    /// the root's canvas. A window's own Show and Hide run only when its visibility really changes,
    /// so a second Show or Hide in a row does nothing.
    /// </summary>
    public class UIService : IUIService
    {
        private readonly IAssetProvider _assetProvider;
        private readonly Dictionary<Type, UISimpleWindow> _windows = new Dictionary<Type, UISimpleWindow>();

        public UIService(IAssetProvider assetProvider)
        {
            _assetProvider = assetProvider;
        }

        public UIRoot GetUIRoot { get; private set; }

        public async UniTask InitAsync()
        {
            var rootPrefab = await _assetProvider.Load<GameObject>(nameof(UIRoot));
            GetUIRoot = Object.Instantiate(rootPrefab).GetComponent<UIRoot>();

            var windowTypes = typeof(UISimpleWindow).Assembly.GetTypes()
                .Where(type => type.IsSubclassOf(typeof(UISimpleWindow)) && !type.IsAbstract);
            foreach (var windowType in windowTypes)
            {
                var prefab = await _assetProvider.Load<GameObject>(windowType.Name);
                var instance = Object.Instantiate(prefab, GetUIRoot.Canvas.transform);
                // Deactivated before the window component is asked for, so the window wakes on its
                // first Show.
                instance.SetActive(false);
                _windows[windowType] = (UISimpleWindow)instance.GetComponent(windowType);
            }
        }

        public T Show<T>() where T : UISimpleWindow
        {
            var window = Get<T>();
            if (!window.gameObject.activeSelf)
                window.Show();
            return window;
        }

        public T Show<T>(Transform parent) where T : UISimpleWindow
        {
            Get<T>().transform.SetParent(parent, false);
            return Show<T>();
        }

        public T Hide<T>() where T : UISimpleWindow
        {
            var window = Get<T>();
            if (window.gameObject.activeSelf)
                window.Hide();
            return window;
        }

        public T Get<T>() where T : UISimpleWindow
        {
            return (T) _windows[typeof(T)];
        }
    }
}
