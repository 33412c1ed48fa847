/*
 * Switches a structure between its own materials and a hologram material while it is unbuilt. The
 * original materials are saved in a StructureStoredMaterials entity, stored under a guid built
 * from the structure's guid. If that entity exists, the hologram is on. Restoring puts each saved
 * material back on its renderer and unregisters the entity. A disposable on the view's lifecycle
 * does the same when the view is torn down.
 */
using CommandService;
using System.Collections.Generic;
using EntityService;
using UniRx;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// SavedMaterials maps each renderer's instance ID to the shared material it had before the
    /// hologram was applied.
    /// </summary>
    public class StructureStoredMaterials : IEntity
    {
        public string Guid { get; private set; }
        public Dictionary<int, Material> SavedMaterials;

        public StructureStoredMaterials(string guid)
        {
            Guid = guid;
            SavedMaterials = new Dictionary<int, Material>();
        }
    }

    public class ChangeStructureAppearanceCommand : Command
    {
        public override string Id => "ChangeStructureAppearanceCommand";
        private readonly EntityStorage _entityStorage;

        public ChangeStructureAppearanceCommand(EntityStorage entityStorage)
        {
            _entityStorage = entityStorage;
        }

        /// <summary>
        /// Both branches can be called more than once safely. A second unbuilt call returns early,
        /// so the saved originals are not overwritten with the hologram material.
        /// </summary>
        public void SetConstructionView(StructureEntity structure, bool isConstructed)
        {
            var materialsGuid = GetStoredMaterialsGuid(structure);
            var renderers = structure.StructureView.GetHologramReplacedRenderers();
            var isStoredMaterialsExists = _entityStorage.HasByGuid(materialsGuid);

            if (isConstructed)
            {
                if (!isStoredMaterialsExists)
                    return;
                
                ClearStoredMaterials(structure, renderers);
            }
            else
            {
                if (isStoredMaterialsExists)
                    return;
                
                var gameResourcesStorage = _entityStorage.GetSingleByType<GameResourcesStorageEntity>();
                var hologramMaterial = gameResourcesStorage.GetMaterial("M_Hologram");
                var storedMaterials = new StructureStoredMaterials(materialsGuid);
                foreach (var renderer in renderers)
                {
                    // Dictionary.Add throws on a duplicate key, so each renderer may appear only
                    // once in the array.
                    storedMaterials.SavedMaterials.Add(renderer.GetInstanceID(), renderer.sharedMaterial);
                    renderer.sharedMaterial = hologramMaterial;
                }
                
                _entityStorage.RegisterEntity(storedMaterials);
                // If the hologram is still on when the view's lifecycle is disposed, the original
                // materials are restored. After SetConstructionView(true) has already cleared
                // them, this call does nothing.
                structure.StructureView.LifecycleObject.Add(Disposable.Create(() => ClearStoredMaterials(structure)));
            }
        }
        
        /// <summary>
        /// The cast expects the entity under this guid to be StructureStoredMaterials. A renderer
        /// missing from the saved map keeps its current material.
        /// </summary>
        private void ClearStoredMaterials(StructureEntity structure, Renderer[] renderers)
        {
            var storedMaterials = (StructureStoredMaterials) _entityStorage.GetByGuid(GetStoredMaterialsGuid(structure));
            foreach (var renderer in renderers)
            {
                if (storedMaterials.SavedMaterials.TryGetValue(renderer.GetInstanceID(), out var storedMaterial))
                {
                    renderer.sharedMaterial = storedMaterial;
                }
            }
            
            _entityStorage.UnRegisterEntity(storedMaterials);
        }

        private void ClearStoredMaterials(StructureEntity structure)
        {
            var materialsGuid = GetStoredMaterialsGuid(structure);
            var isStoredMaterialsExists = _entityStorage.HasByGuid(materialsGuid);
            if (isStoredMaterialsExists)
            {
                var renderers = structure.StructureView.GetHologramReplacedRenderers();
                ClearStoredMaterials(structure, renderers);
            }
        }

        /// <summary>
        /// For example, the structure guid "abc" gives "abc_stored_materials_data".
        /// </summary>
        private string GetStoredMaterialsGuid(StructureEntity structure) =>
            structure.Guid + "_stored_materials_data";
    }
}
