/*
 * Builds the moving crate entities that carry resource portions and hands out one tinted material
 * per resource. Build creates an empty view object and adds either the resource's prefab or a
 * sphere coloured by GetResourceMaterial. It wraps the result in a TransportingResourceEntity
 * whose position stream moves the model. Prefab lookups and materials are cached per resource
 * type, and the game resources storage is fetched once, on the first prefab cache miss.
 */
using System.Collections.Generic;
using EntityService;
using ModelService;
using UniRx;
using UnityEngine;

namespace Game
{
    public class TransportingResourcesBuilder
    {
        const string CrateKeyword = "crate";
        
        readonly Material _crateMaterial;
        private readonly IItemModelStorage<ProductionResourceModel> _resourceModels;
        readonly EntityStorage _entityStorage;
        
        readonly Dictionary<string, Material> _materials = new Dictionary<string, Material>();
        private GameResourcesStorageEntity _gameResourcesStorage;
        
        /// <summary>
        /// Set once the storage is fetched, so GetSingleByType runs at most once per builder.
        /// </summary>
        private bool _gameResourcesStorageCached = false;
        
        private Dictionary<string, GameObject> _cachedResourcePrefabs = 
            new Dictionary<string, GameObject>();

        public TransportingResourcesBuilder(IModelStorage modelStorage, EntityStorage entityStorage)
        {
            _entityStorage = entityStorage;
            _crateMaterial = Resources.Load<Material>("TEMP/CrateMaterial");
            _resourceModels = modelStorage.GetStorage<ProductionResourceModel>();
        }

        public TransportingResourceEntity Build(ProductionResourcePortion portion)
        {
            GameObject model;
            var view = new GameObject(portion.Type + CrateKeyword);
            GameObject resourcePrefab;
            if (!_cachedResourcePrefabs.TryGetValue(portion.Type, out resourcePrefab))
            {
                if (!_gameResourcesStorageCached)
                {
                    _gameResourcesStorage = _entityStorage.GetSingleByType<GameResourcesStorageEntity>();
                    _gameResourcesStorageCached = true;
                }
                resourcePrefab = _gameResourcesStorage.GetPrefab(PrefabKeys.ToResourceViewKey(portion.Type));
                // A null result is cached too, so a resource without a prefab falls back to the
                // sphere without querying the storage again.
                _cachedResourcePrefabs[portion.Type] = resourcePrefab;
            }

            const float size = GameConstants.ItemCrateSize;
            
            // The fallback sphere is 80% of the crate size, for example 0.8 when ItemCrateSize is
            // 1.
            var sideScale = size * 0.8f;
            if (resourcePrefab == null)
            {
                model = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                model.transform.SetParent(view.transform, false);
                model.GetComponentInChildren<Renderer>().sharedMaterial = GetResourceMaterial(portion.Type);
                model.transform.localScale = sideScale * Vector3.one;
            }
            else
            {
                model = Object.Instantiate(resourcePrefab, view.transform);
            }

            var entity = new TransportingResourceEntity(portion, size, view);
            
            // Moves the model's world position, not the view object's, and the subscription ends
            // with the entity's lifecycle.
            entity.PositionProperty.Subscribe(pos => model.transform.position = pos).AddTo(entity.LifecycleObject);

            return entity;
        }

        public Material GetResourceMaterial(string resourceKey)
        {
            if (!_materials.TryGetValue(resourceKey, out var material))
            {
                // Each resource key gets its own copy of the crate material, so setting its colour
                // leaves the shared base material untouched.
                material = Object.Instantiate(_crateMaterial);
                material.color = _resourceModels.Get(resourceKey).CrateColor;
                _materials[resourceKey] = material;
            }

            return material;
        }
    }
}
