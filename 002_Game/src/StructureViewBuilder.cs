/*
 * Creates scene views for structures and their helper markers. BuildView picks the view by model
 * id. Pipe ids get a pipe view and belt ids a conveyor view. Every other id gets an empty parent
 * object holding either the model's prefab or a placeholder cube, sized for balancers or otherwise
 * by PrepareRegularStructureView. Conveyor and generic views are announced through MessageBroker,
 * but pipe views are not. The game resources storage is looked up on the first BuildView call and
 * read afterwards by GetPrefabWithRotation and AddWorkstationView, so those need BuildView to have
 * run once.
 */
using System;
using LocalizationService;
using ModelService;
using TMPro;
using UnityEngine;
using CommandService;
using EntityService;
using UniRx;


namespace Game
{
    public class StructureViewBuilder
    {
        readonly GameObject _turnLeftPipeView;
        readonly GameObject _turnRightPipeView;
        readonly GameObject _directionArrowPrefab;
        readonly TMP_Text _portLabelViewPrefab;
        readonly Material _redMaterial;
        readonly Material _greenMaterial;
        readonly Material _defaultMaterial;
        readonly ILocalization _localization;
        readonly TransportingResourcesBuilder _transportingResourcesBuilder;
        readonly IItemModelStorage<ProductionModel> _productionModels;
        readonly IItemModelStorage<RecipeModel> _recipeModels;
        readonly IItemModelStorage<StructureStorageModel> _storageModels;
        readonly IItemModelStorage<ProductionResourceModel> _resourceModels;
        readonly ICommandStorage _commandStorage;
        /// <summary>
        /// Layer given to the root of each generic view's model.
        /// </summary>
        private const string ObstacleLayerName = "Obstacle";
        
        /// <summary>
        /// Filled lazily by BuildView and null until then.
        /// </summary>
        private GameResourcesStorageEntity _resourcesStorage;
        
        const float PortLabelsHeight = 2;
        readonly EntityStorage _entityStorage;
        
        public StructureViewBuilder(
            ILocalization localization, TransportingResourcesBuilder resourceBuilder,
            IModelStorage modelStorage, EntityStorage entityStorage, ICommandStorage commandStorage)
        {
            _localization = localization;
            _transportingResourcesBuilder = resourceBuilder;
            _entityStorage = entityStorage;
            _commandStorage = commandStorage;
            _productionModels = modelStorage.GetStorage<ProductionModel>();
            _recipeModels = modelStorage.GetStorage<RecipeModel>();
            _storageModels = modelStorage.GetStorage<StructureStorageModel>();
            _resourceModels = modelStorage.GetStorage<ProductionResourceModel>();

            _turnLeftPipeView = Resources.Load<GameObject>("TEMP/liquid_pipe_turn_left");
            _turnRightPipeView = Resources.Load<GameObject>("TEMP/liquid_pipe_turn_right");
            _portLabelViewPrefab = Resources.Load<TMP_Text>("TEMP/text_label");
            _directionArrowPrefab = Resources.Load<GameObject>("TEMP/direction_arrow");
            _redMaterial = Resources.Load<Material>("TEMP/RedMaterial");
            _greenMaterial = Resources.Load<Material>("TEMP/GreenMaterial");
            _defaultMaterial = Resources.Load<Material>("TEMP/default_material");
        }

        public IStructureView BuildView(StructureEntity structure)
        {
            // Cached on first use, so the resources storage entity only needs to exist by the time
            // the first view is built.
            if (_resourcesStorage == null) _resourcesStorage = _entityStorage.GetSingleByType<GameResourcesStorageEntity>();
            
            IStructureView view;
            switch (structure.ModelId)
            {
                case "liquid_pipe":
                case "steam_pipe":
                case "light_gas_pipe":
                case "heavy_gas_pipe":
                case "condensate_pipe":
                case "service_water_pipe":
                    return BuildPipeView(structure, ConveyorRotation.NoRotation);
                case "conveyor_belt":
                case "fast_conveyor_belt":
                    // Pipes and belts are built unturned here; the turn variants are chosen by
                    // passing a rotation to BuildPipeView or BuildConveyorView.
                    view = BuildConveyorView(structure, ConveyorRotation.NoRotation);
                    MessageBroker.Default.Publish(new SceneEntityOnStructureViewPlacedMessage
                    {
                        StructureView = view, IsConveyor = true
                    });
                    return view;
                
                default:
                    // The parent object and the looked-up prefab share the key modelId + "_view",
                    // so a model id "furnace" looks up "furnace_view".
                    var tempViewParentObject = new GameObject(structure.ModelId + "_view");
                    var viewPrefab = _resourcesStorage.GetPrefab(structure.ModelId + "_view");
                    var isModelPrefabFound = viewPrefab != null;
                    
                    // Without a prefab, a cube primitive is created instead, so the structure
                    // still gets a visible shape.
                    var placeholderView = !isModelPrefabFound
                        ? GameObject.CreatePrimitive(PrimitiveType.Cube) 
                        : UnityEngine.Object.Instantiate(viewPrefab);
                    
                    if (!isModelPrefabFound)
                    {
                        // Only the placeholder cube gets the default material; a found prefab
                        // keeps its own materials.
                        placeholderView.GetComponent<Renderer>().sharedMaterial = _defaultMaterial;
                    }
                    // Passing false for worldPositionStays keeps the child's local transform, so
                    // it sits at the parent's origin.
                    placeholderView.transform.SetParent(tempViewParentObject.transform, false);
                    switch (structure.ModelId)
                    {
                        case "three_cells_balancer":
                        case "two_cells_balancer":
                        case "light_gas_balancer":
                        case "liquid_balancer":
                        case "heavy_gas_balancer":
                            // Balancers stretch to their footprint, Size.x by Size.y, with a
                            // height of 1 and a lift of 0.5. For a unit cube this puts the base on
                            // the ground; Size (3,1) gives scale (3,1,1). The same scaling applies
                            // when a prefab was found.
                            placeholderView.transform.localScale = new Vector3(structure.Size.x, 1, structure.Size.y);
                            placeholderView.transform.localPosition = new Vector3(0, 0.5f, 0);
                            break;
                        default:
                            PrepareRegularStructureView(
                                structure, 
                                new ModelStatusInfo {IsModelPrefabFound = isModelPrefabFound, PlaceholderView = placeholderView}
                                );
                            break;
                    }
        
                    // Rotation goes on the parent, so offsets and scales already set on the child
                    // stay in the structure's own frame.
                    tempViewParentObject.transform.rotation = structure.Orientation.ToRotation();
                    // Only the model's root object gets the layer; its children keep their own
                    // layers.
                    placeholderView.layer = LayerMask.NameToLayer(ObstacleLayerName);
                    view = tempViewParentObject.AddComponent<SimpleStructureView>();
                    MessageBroker.Default.Publish(new SceneEntityOnStructureViewPlacedMessage
                    {
                        StructureView = view, IsConveyor = false
                    });
                    return view;
            }
        }

        public void TEMP_AddPortViews(StructureEntity structure, TransportingStructureModel transportModel)
        {
            // Labels use the camera's up vector, flattened onto the ground plane and normalized,
            // as their up direction.
            Vector3 flatCameraForward = Vector3.ProjectOnPlane(_entityStorage.GetSingleByType<CameraEntity>().Camera.transform.up, Vector3.up).normalized;
            foreach (var portConfig in transportModel.PortsList)
            {
                // InOut ports get no marker; only pure inputs and outputs are drawn, green for
                // inputs and red for outputs.
                if (portConfig.ConnectionType == PortConnectionType.InOut) continue;
                var isInputPort = portConfig.ConnectionType == PortConnectionType.In;
                var portGridPosition = portConfig.Position.GridPos;
                // Default-type ports use the straight conveyor prefab as their marker, and all
                // other port types use the straight liquid pipe prefab.
                GameObject prefab = portConfig.TransportationConfig.PortType == PortType.Default
                    ? GetPrefabWithRotation("conveyor_belt", ConveyorRotation.NoRotation)
                    : GetPrefabWithRotation("liquid_pipe", ConveyorRotation.NoRotation);
                // A missing prefab skips only this port; ports after it still get their markers.
                if (prefab == null) continue;
                var view = UnityEngine.Object.Instantiate(prefab, structure.StructureView.Transform);
                view.GetComponentInChildren<Renderer>().sharedMaterial = isInputPort ? _greenMaterial : _redMaterial;
                // Centres the marker in its cell relative to the structure centre. Size (3,2) with
                // grid position (0,1) gives x = -1.5 + 0 + 0.5 = -1 and z = -1 + 1 + 0.5 = 0.5,
                // both scaled by CellSize.
                view.transform.localPosition =
                    GameConstants.CellSize * new Vector3(-structure.Size.x * 0.5f + portGridPosition.x + .5f, 0f,
                        -structure.Size.y * 0.5f + portGridPosition.y + .5f);

                var orientation = portConfig.Position.CellSide;
                // Input markers add 2 to the side value before ToRotation, so input and output
                // markers on the same side get different rotations.
                if (isInputPort) orientation = (CellSide)((int) orientation + 2);
                view.transform.localRotation = orientation.ToRotation();

                // Only an InclusiveResourceFilter that allows exactly one resource gets a name
                // label; other filters and wider masks leave the port unlabelled.
                switch (portConfig.ResourcesFilter)
                {
                    case InclusiveResourceFilter inclusiveResourceFilter:
                        var allowedResources = inclusiveResourceFilter.GetResourcesMask();
                        if (allowedResources.Length == 1)
                        {
                            var portLabel = UnityEngine.Object.Instantiate(_portLabelViewPrefab, view.transform);
                            var allowedResourceName = _localization.Get(LocalizationKeys.ToProductionResourceName(allowedResources[0]));
                            
                            var labelTransform = portLabel.transform;
                            labelTransform.localScale = 0.5f * Vector3.one;
                            // The label's forward points straight down, so it lies flat and is
                            // read from above. It is then placed PortLabelsHeight above the marker
                            // in world space.
                            labelTransform.rotation = Quaternion.LookRotation(Vector3.down, flatCameraForward);
                            labelTransform.position = view.transform.position + PortLabelsHeight * Vector3.up;
                            portLabel.color = portConfig.ConnectionType == PortConnectionType.In ? Color.green : Color.red;
                            portLabel.text = allowedResourceName;
                        }

                        break;
                }

                var directionArrow = UnityEngine.Object.Instantiate(
                    _directionArrowPrefab,
                    view.transform);
                // The arrow sits one unit behind the marker's origin for inputs and one unit ahead
                // of it for outputs, in the marker's local frame.
                directionArrow.transform.localPosition = new Vector3(0f, 0f, isInputPort ? -1 : 1);
                directionArrow.transform.localRotation = Quaternion.identity;
            }
        }

        /// <summary>
        /// Returns null when the rotation prefab is missing; the empty parent object already
        /// created is then destroyed.
        /// </summary>
        public IStructureView BuildConveyorView(StructureEntity structure, ConveyorRotation rotation)
        {
            var conveyorParentView = new GameObject(structure.ModelId + "_view");
            var prefab = GetPrefabWithRotation(structure.ModelId, rotation);
            
            if (prefab == null)
            {
                UnityEngine.Object.Destroy(conveyorParentView);
                return null;
            }
            
            // The prefab is placed at world origin with identity rotation. This equals the
            // parent's local origin because the new parent has not been moved yet; only the parent
            // is rotated afterwards.
            UnityEngine.Object.Instantiate(
                prefab,
                Vector3.zero, 
                Quaternion.identity,
                conveyorParentView.transform);

            conveyorParentView.transform.rotation = structure.Orientation.ToRotation();
            return conveyorParentView.AddComponent<SimpleStructureView>();
        }

        public IStructureView BuildPipeView(StructureEntity structure, ConveyorRotation rotation)
        {
            var pipeView = new GameObject(structure.ModelId + "_view");
            var pipePrefab = GetPrefabWithRotation(structure.ModelId, rotation);
            // Same as for conveyors: a missing prefab destroys the empty parent object and returns
            // null.
            if (pipePrefab == null)
            {
                UnityEngine.Object.Destroy(pipeView);
                return null;
            }
            
            UnityEngine.Object.Instantiate(pipePrefab,
                Vector3.zero, Quaternion.identity,
                pipeView.transform
            );

            // The layout matches conveyors: the parent is rotated and the instance sits at its
            // origin. Unlike BuildView's generic path, no layer is set and no message is published
            // here.
            pipeView.transform.rotation = structure.Orientation.ToRotation();
            return pipeView.AddComponent<SimpleStructureView>();
        }

        /// <summary>
        /// Needs BuildView to have run once, since it reads the cached resources storage, and needs
        /// the structure's view to exist. It uses the same cell-centring formula as the port
        /// markers.
        /// </summary>
        public Transform AddWorkstationView(StructureEntity structure, WorkStationPosition position)
        {
            var prefab = _resourcesStorage.GetPrefab(PrefabKeys.WorkstationPrefab);
            var view = UnityEngine.Object.Instantiate(prefab, structure.StructureView.Transform);

            var size = structure.Size;

            view.transform.localPosition =
                GameConstants.CellSize * new Vector3(-size.x * 0.5f + position.CellPosition.x + .5f, 0f,
                    -size.y * 0.5f + position.CellPosition.y + .5f);
            view.transform.localRotation = position.Orientation.ToRotation();
            return view.transform;
        }
        
        private GameObject GetPrefabWithRotation(string structureId, ConveyorRotation rotation)
        {
            // The key is structureId + "_view", plus "_rotation_left" or "_rotation_right" for
            // turns, so "conveyor_belt" with RotationLeft gives
            // "conveyor_belt_view_rotation_left". A missing prefab is logged and returned as null.
            var prefabKey = structureId + "_view";
            switch (rotation)
            {
                case ConveyorRotation.RotationLeft:
                    prefabKey += "_rotation_left";
                    break;
                
                case ConveyorRotation.RotationRight:
                    prefabKey += "_rotation_right";
                    break;
            }
            var prefab = _resourcesStorage.GetPrefab(prefabKey);
            if (prefab == null) Debug.LogError("prefab " + prefabKey + " not found");
            return prefab;
        }

        void PrepareRegularStructureView(StructureEntity structure, ModelStatusInfo modelStatusInfo)
        {
            var modelId = structure.ModelId;
            // For placeholders, the height is a quarter of the smaller footprint side and
            // everything is scaled by 1.8. Size (4,2) gives a height of 0.5, a scale of (7.2, 0.9,
            // 3.6) and y = 0.45, which puts the cube's base on the ground.
            var placeHolderSize = Mathf.Min(structure.Size.x, structure.Size.y) * 0.25f;
            
            if (!modelStatusInfo.IsModelPrefabFound)
            {
                var placeHolderTransform = modelStatusInfo.PlaceholderView.transform;
                placeHolderTransform.localScale = 1.8f * new Vector3(structure.Size.x, placeHolderSize, structure.Size.y);
                placeHolderTransform.localPosition = new Vector3(0, 1.8f * placeHolderSize * 0.5f, 0);
            }

            
            // Production models are checked before storage models, so an id found in both is
            // coloured by its recipe's first output resource.
            if (_productionModels.HasKey(modelId))
            {
                var productionModel = _productionModels.Get(modelId);
                // The recipe is looked up even when a prefab was found, though its colour is only
                // applied to placeholders.
                var recipeModel = _recipeModels.Get(productionModel.RecipeId);
                if (!modelStatusInfo.IsModelPrefabFound
                    && recipeModel.OutputResources !=null
                    && recipeModel.OutputResources.Length != 0)
                    modelStatusInfo.PlaceholderView.GetComponent<Renderer>().sharedMaterial
                        = _transportingResourcesBuilder.GetResourceMaterial(recipeModel.OutputResources[0].Type);
            }

            else if (_storageModels.HasKey(modelId))
            {
                if (!modelStatusInfo.IsModelPrefabFound)
                {
                    var storageCapacities = _storageModels.Get(modelId).ResourcesCapacity;
                    var storageResourceEnumerator = storageCapacities.GetEnumerator();
                    // Colours the placeholder by the first resource key that the capacity
                    // collection yields on enumeration.
                    storageResourceEnumerator.MoveNext();
                    var resourceName = storageResourceEnumerator.Current.Key;
                    modelStatusInfo.PlaceholderView.GetComponent<Renderer>().sharedMaterial =
                        _transportingResourcesBuilder.GetResourceMaterial(resourceName);
                }
            }
        }

        /// <summary>
        /// Carries the prefab lookup result and the model object from BuildView to
        /// PrepareRegularStructureView.
        /// </summary>
        struct ModelStatusInfo 
        {
            public bool IsModelPrefabFound;
            public GameObject PlaceholderView;
        }

    }
}
