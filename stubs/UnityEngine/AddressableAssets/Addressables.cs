// Stand-in for Unity's Addressables: the catalog is Data/AssetCatalog.csv in the game's data folder (address, type,
// space-separated labels, and for a prefab the space-separated keys of its serialized dictionaries, the components it
// carries, such as a model's BoxCollider, and the name of its layer). Every asset is a blank placeholder named by its address; an unknown key fails. Nothing is
// remote, so the download size is 0.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        public enum MergeMode
        {
            None = 0,
            UseFirst = 0,
            Union = 1,
            Intersection = 2
        }

        private static readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();
        private static List<Location> _catalog;

        private static List<Location> Catalog => _catalog ??= File.ReadAllLines(Path.Combine(Application.dataPath, "Data", "AssetCatalog.csv"))
            .Skip(1)
            .Where(line => line.Trim().Length > 0)
            .Select(line => line.Split(','))
            .Select(cells => new Location(cells[0].Trim(), cells[1].Trim(), Words(cells, 2), Words(cells, 3), Words(cells, 4), Words(cells, 5)))
            .ToList();

        private static string[] Words(string[] cells, int index) =>
            cells.Length > index ? cells[index].Split(' ', StringSplitOptions.RemoveEmptyEntries) : new string[0];

        public static AsyncOperationHandle<IResourceLocator> InitializeAsync() =>
            Start<IResourceLocator>(() => new Locator(Catalog.Select(location => (object)location.PrimaryKey)
                .Concat(Catalog.SelectMany(location => location.Labels)).Distinct().ToList()));

        public static AsyncOperationHandle<long> GetDownloadSizeAsync(IEnumerable keys) => Start(() => 0L);

        public static AsyncOperationHandle DownloadDependenciesAsync(IEnumerable keys, MergeMode mode, bool autoReleaseHandle = false) =>
            Start<object>(() => null);

        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key, Type type = null) =>
            Start<IList<IResourceLocation>>(() => Catalog
                .Where(location => location.Matches((string)key) && (type == null || type.IsAssignableFrom(location.ResourceType)))
                .Cast<IResourceLocation>().ToList());

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key) =>
            Start(() => (TObject)(object)LoadAsset(key is AssetReference reference ? reference.RuntimeKey : key, typeof(TObject)));

        public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(IList<IResourceLocation> locations, Action<TObject> callback) =>
            Start<IList<TObject>>(() =>
            {
                var assets = new List<TObject>();
                foreach (var location in locations)
                {
                    var asset = (TObject)(object)LoadAsset(location, typeof(TObject));
                    assets.Add(asset);
                    callback?.Invoke(asset);
                }
                return assets;
            });

        /// <summary>
        /// Release only marks the operation, and the placeholder stays cached in _assets;
        /// Addressables counts references and unloads an asset once its last handle is released.
        /// </summary>
        public static void Release(AsyncOperationHandle handle) => handle.Operation.Released = true;

        internal static Object LoadAsset(object key, Type type)
        {
            var location = key as Location ?? Catalog.FirstOrDefault(entry => entry.PrimaryKey == key as string && type.IsAssignableFrom(entry.ResourceType))
                ?? throw new InvalidKeyException(key, type);
            if (!_assets.TryGetValue(location.PrimaryKey, out var asset) || asset == null)
                _assets[location.PrimaryKey] = asset = location.CreatePlaceholder();
            return asset is GameObject prefab && typeof(Component).IsAssignableFrom(type) ? prefab.GetComponent(type) : asset;
        }

        private static AsyncOperationHandle<T> Start<T>(Func<T> work)
        {
            var operation = new Operation();
            operation.Finish(() => work());
            return new AsyncOperationHandle<T>(operation);
        }

        private sealed class Locator : IResourceLocator
        {
            public Locator(IEnumerable<object> keys) => Keys = keys;

            public IEnumerable<object> Keys { get; }
        }

        private sealed class Location : IResourceLocation
        {
            private readonly string _typeName;
            public readonly string[] Labels;
            private readonly string[] _keys;
            private readonly string[] _components;
            private readonly string[] _layer;

            public Location(string address, string typeName, string[] labels, string[] keys, string[] components, string[] layer)
            {
                PrimaryKey = address;
                _typeName = typeName;
                Labels = labels;
                _keys = keys;
                _components = components;
                _layer = layer;
            }

            public string PrimaryKey { get; }

            public Type ResourceType => EngineLoop.FindType(_typeName, typeof(Object)) ?? typeof(void);

            public bool Matches(string key) => PrimaryKey == key || Labels.Contains(key);

            public Object CreatePlaceholder()
            {
                if (ResourceType == typeof(GameObject) || typeof(Component).IsAssignableFrom(ResourceType))
                {
                    var prefab = new GameObject(PrimaryKey) { IsPlaceholder = true, IsAsset = true, PlaceholderKeys = _keys };
                    foreach (var component in _components)
                        prefab.AddComponent(EngineLoop.FindType(component, typeof(Component)));
                    foreach (var layer in _layer)
                        prefab.layer = LayerMask.NameToLayer(layer);
                    return prefab;
                }
                var asset = (Object)Activator.CreateInstance(ResourceType, true);
                asset.name = PrimaryKey;
                return asset;
            }
        }
    }

    public class InvalidKeyException : Exception
    {
        public InvalidKeyException(object key, Type type) : base($"No Location found for Key={key}, Type={type}")
        {
        }
    }

    public class AssetReference
    {
        public AssetReference(string guid) => AssetGUID = guid;

        public string AssetGUID { get; }
        public object RuntimeKey => AssetGUID;
    }
}

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator
    {
        IEnumerable<object> Keys { get; }
    }
}
