/*
 * Runs the tech card for one structure and blocks camera controls while the card is open. It fills
 * the window with the video, icon, name and description keyed by the structure id. It closes on
 * the "close" button or on a CloseAllModalWindowMessage, opens a video pop-up on play, and mirrors
 * the structure's state. For production structures it adds parameter rows and sliders, input and
 * output resources and electricity, and registers rects with UI element providers. Dispose ends
 * the subscriptions, hides and clears the window, publishes a hover-end message and releases the
 * flag.
 */
using System;
using InteractorService;
using LocalizationService;
using Services;
using UIService;
using UnityEngine;
using CommandService;
using EntityService;
using ModelService;
using UniRx;

namespace Game
{
    /// <summary>
    /// Интерактор карточки здания с основной информацией о нем 
    /// </summary>
    public class UITechCardInteractor : Interactor
    {
        private readonly ILocalization _localization;
        private readonly IModelStorage _modelStorage;
        private readonly IUIService _uiService;
        private readonly ISpriteAssetManager _spriteManager;
        private readonly ICommandStorage _commandStorage;
        private readonly IFlagsManager _flags;
        private readonly EntityStorage _entityStorage;
        private readonly ModularStructure _modularStructure;
        /// <summary>
        /// Key for models, sprites, localization and the video clip. The live structure itself
        /// comes from _modularStructure.
        /// </summary>
        private readonly string _structureId;
        /// <summary>
        /// Handle returned by AddTemporalFlag. Dispose releases it and sets it to null, so a second
        /// Dispose does not release it again.
        /// </summary>
        private IDisposable _cameraBlockFlag;


        public UITechCardInteractor(ILocalization localization,
            IModelStorage modelStorage,
            IUIService uiService,
            ISpriteAssetManager spriteManager,
            ICommandStorage commandStorage,
            IFlagsManager flags,
            EntityStorage entityStorage,
            ModularStructure modularStructure,
            string structureId)
        {
            _localization = localization;
            _modelStorage = modelStorage;
            _uiService = uiService;
            _spriteManager = spriteManager;
            _entityStorage = entityStorage;
            _modularStructure = modularStructure;
            _structureId = structureId;
            _commandStorage = commandStorage;
            _flags = flags;
        }

        public override void Init()
        {
            base.Init();

            // Taken first, so the camera stays blocked for as long as the card is open.
            _cameraBlockFlag = _flags.AddTemporalFlag<BlockCameraControlsFlag>();

            var window = _uiService.Show<UITechCardWindow>();
            // Cleared before filling so that no cells from earlier content stay in the window.
            window.Clear();
            var gameResourcesStorageEntity = _entityStorage.GetSingleByType<GameResourcesStorageEntity>();
            // The clip key is the structure id plus "_video", the same key the video pop-up uses.
            window.SetVideoClip(gameResourcesStorageEntity.GetVideoClip($"{_structureId}_video"));

            window.SetSpriteIcon(_spriteManager.GetSprite(SpriteKeys.ToBuildingSmallIconName(_structureId)));
            window.SetHeader(_localization.Get(LocalizationKeys.ToBuildingName(_structureId)));
            window.SetDescription(_localization.Get(LocalizationKeys.ToBuildingDescription(_structureId)));

            // Both the button and the broadcast message lead to Dispose, so Dispose can be reached
            // from either path.
            window.ButtonsProvider.Subscribe("close", Dispose);
            MessageBroker.Default.Receive<CloseAllModalWindowMessage>()
                .Subscribe(_ => { Dispose(); })
                .AddTo(CompositeDisposable);

            window.PlayClickCommand.Subscribe(unit =>
                {
                    // The pop-up is created as a closable child with the same structure id and
                    // initialised at once.
                    AddClosableInteractor<UITechCardVideoPopUpInteractor>(_structureId).Init();
                })
                .AddTo(CompositeDisposable);

            // The handler ignores its argument and reads StructureState.Value again to set the
            // window state.
            _modularStructure.StructureState
                .Subscribe(id =>
                {
                    window.SetState(_modularStructure.StructureState.Value);
                })
                .AddTo(CompositeDisposable);

            // Everything below applies only to structures with a production module. Other
            // structures show only the common part and register no rect providers.
            if (!_modularStructure.Modules.ContainsKey(StructureModuleType.Production)) return;

            var productionModule = _modularStructure.Modules[StructureModuleType.Production] as ProductionModule;

            if (productionModule == null) return;

            // The parameter list comes from the production model for this structure id, not from
            // the module's current settings.
            var structureParameters = _modelStorage.GetItem<ProductionModel>(_structureId);

            // Undefined is skipped. Every other parameter goes through SetWorkingParam, which
            // returns early for Electricity. Every parameter except Electricity also gets a
            // slider, because electricity has its own block in UpdateElectricityBlock.
            foreach (var param in structureParameters.InitialParameters)
            {
                if (param.Parameter == ProcessParameter.Undefined)
                {
                    continue;
                }

                SetWorkingParam(param, window);

                if (param.Parameter == ProcessParameter.Electricity)
                {
                    continue;
                }

                SetSetterParam(param, productionModule, window);
            }

            // These run after the parameter loop. UpdateElectricityBlock may add an electricity
            // value to the module's process settings.
            SetupInputResources(productionModule, window);
            SetupOutputResources(productionModule, window);
            UpdateElectricityBlock(productionModule, window);
            
            // Both registrations are added to CompositeDisposable and are disposed together with
            // the card.
            var getUiElementProviderCommand = _commandStorage.Get<GetUiElementProviderCommand>();
            getUiElementProviderCommand
                .RegisterRectProvider(UIProviderKeys.TechCardWindowParametersZone, window.ParametersZone)
                .AddTo(CompositeDisposable);
            
            getUiElementProviderCommand
                .RegisterRectProvider(UIProviderKeys.TechCardProductionSpeedContainer, window.OutputResourceContainer)
                .AddTo(CompositeDisposable);
        }

        /// <summary>
        /// Builds the three electricity labels. If the process settings have no electricity value,
        /// the model's setup is applied first so that a current value can be read; this changes the
        /// module's settings, not only the view.
        /// </summary>
        private void UpdateElectricityBlock(ProductionModule productionModule, UITechCardWindow window)
        {
            var productionSettings = productionModule.ProcessSettings;
            var structureParameters = _modelStorage.GetItem<ProductionModel>(_structureId);
            var electricityParamSetup = structureParameters.GetParameterSetup(ProcessParameter.Electricity);
            if (!productionSettings.HasParam(ProcessParameter.Electricity))
            {
                productionSettings.ApplySetup(electricityParamSetup);
            }

            // Example: min 10, max 50, prefix kW and a current value of 32.6 give labels showing
            // 10 kW, 50 kW and 33 kW, because the 0 format rounds to whole numbers.
            var currentValue = productionSettings[ProcessParameter.Electricity];

            window.SetElectricityMinValue(
                $"Мин. потребление: <color=#FAC84B>{electricityParamSetup.MinValue:0} {electricityParamSetup.Prefix}</color>");
            window.SetElectricityMaxValue(
                $"Макс. потребление: <color=#FAC84B>{electricityParamSetup.MaxValue:0} {electricityParamSetup.Prefix}</color>");
            window.SetElectricityCurrentValue(
                $"Тек. потребление: <color=#FAC84B>{currentValue:0} {electricityParamSetup.Prefix}</color>");
        }

        /// <summary>
        /// Adds one working-range row with a fixed header and WorkMinValue and WorkMaxValue rounded
        /// to whole numbers. Electricity returns without adding a row. Undefined gets an empty
        /// header, and an enum value not listed here throws ArgumentOutOfRangeException.
        /// </summary>
        private void SetWorkingParam(ProcessParameterSetup param, UITechCardWindow window)
        {
            var header = string.Empty;
            switch (param.Parameter)
            {
                case ProcessParameter.Undefined:
                    break;
                case ProcessParameter.Temperature:
                    header = "Рабочая температура:";
                    break;
                case ProcessParameter.Pressure:
                    header = "Рабочее давление:";
                    break;
                case ProcessParameter.Saturation:
                    header = "Рабочее насыщение:";
                    break;
                case ProcessParameter.Electricity:
                    return;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            var minValueText = $"Mин. значениe: <color=#FAC84B>{param.WorkMinValue:0} {param.Prefix}</color>";
            var maxValueText = $"Mакс. значениe: <color=#FAC84B>{param.WorkMaxValue:0} {param.Prefix}</color>";

            window.SetWorkingParams(header, minValueText, maxValueText);
        }

        /// <summary>
        /// Builds one slider cell. CurrentValue is the live situation value and SettedValue starts
        /// from the process setting. Each change of SettedValue is written back to the process
        /// settings as a new setup carrying the model's min, max and prefix.
        /// </summary>
        private void SetSetterParam(ProcessParameterSetup initialParam, ProductionModule productionModule,
            UITechCardWindow window)
        {
            var processSettings = productionModule.ProcessSettings;
            var situationParameters = productionModule.SituationParameters;

            // The header is localized using the enum member's name, for example Temperature.
            var data = new TechCardSetterParamProtocol
            {
                Header = _localization.Get(initialParam.Parameter.ToString()),
                MinValue = initialParam.MinValue,
                MaxValue = initialParam.MaxValue,
                Postfix = initialParam.Prefix,
                CurrentValue = situationParameters[initialParam.Parameter],
            };

            // A ReactiveProperty emits its current value on subscribe, so the subscription below
            // applies the starting value once straight away.
            data.SettedValue = new ReactiveProperty<float>(processSettings[initialParam.Parameter]);

            data.SettedValue
                .Subscribe(f =>
                {
                    var processParameterSetup = new ProcessParameterSetup
                    {
                        Parameter = initialParam.Parameter,
                        Value = f,
                        MinValue = initialParam.MinValue,
                        MaxValue = initialParam.MaxValue,
                        Prefix = initialParam.Prefix
                    };
                    processSettings.ApplySetup(processParameterSetup);
                })
                .AddTo(CompositeDisposable);

            // The window builds and returns the cell. Its set-value slider rect is registered
            // under a key built from the parameter name and disposed with the card.
            var setterCell = window.SetSetterCell(data);

            _commandStorage.Get<GetUiElementProviderCommand>()
                .RegisterRectProvider(UIProviderKeys.ToTechCardParameterLineKey(initialParam.Parameter.ToString()),
                    setterCell.GetSettedValueSlider().GetComponent<RectTransform>())
                .AddTo(CompositeDisposable);
        }

        /// <summary>
        /// Adds one cell per recipe input, with count text such as "x3" for volume 3. With more
        /// than three inputs, the first three cells get arrow states 1, 0 and 2 and the rest get 0.
        /// With three or fewer inputs, every cell gets 0. Four inputs, for example, give 1, 0, 2,
        /// 0.
        /// </summary>
        private void SetupInputResources(ProductionModule productionModule, UITechCardWindow window)
        {
            var count = productionModule.Recipe.InputResources.Length;
            var hasMulti = count > 3;
            for (int i = 0; i < productionModule.Recipe.InputResources.Length; i++)
            {
                var resource = productionModule.Recipe.InputResources[i];
                var sprite = _spriteManager.GetSprite(resource.Type);
                var cellView = window.SetInputCell(sprite, "x" + resource.Volume, resource.Type);
                if (hasMulti)
                {
                   
                    var arrowState = i switch
                    {
                        0 => 1,
                        1 => 0,
                        2 => 2,
                        _ => 0
                    };

                    cellView.SetArrowState(arrowState);
                }
                else
                {
                    cellView.SetArrowState(0);
                }
            }
        }

        /// <summary>
        /// An empty output list switches the window to its no-output state. Otherwise each output
        /// gets a cell that also receives the module and the volume for its live rate display.
        /// </summary>
        private void SetupOutputResources(ProductionModule productionModule, UITechCardWindow window)
        {
            if (productionModule.Recipe.OutputResources.Length == 0)
            {
                window.SetNoOutput(true);
            }
            else
            {
                window.SetNoOutput(false);

                foreach (var resource in productionModule.Recipe.OutputResources)
                {
                    var sprite = _spriteManager.GetSprite(resource.Type);
                    window.SetOutputCell(sprite, "x" + resource.Volume, productionModule, resource.Volume,
                        resource.Type);
                }
            }
        }

        public override void Dispose()
        {
            // base.Dispose runs first and ends every subscription, including the close message,
            // the state updates and the slider write-backs. Only then is the window hidden.
            base.Dispose();
            var window = _uiService.Hide<UITechCardWindow>();
            // Hide returns the window, and it is cleared so that no cells remain for the next
            // show.
            window.Clear();

            // A hover-end message is published on every Dispose.
            MessageBroker.Default.Publish(new UIResourceHoverEndMessage());

            if (_cameraBlockFlag != null)
            {
                _cameraBlockFlag.Dispose();
                _cameraBlockFlag = null;
            }
        }
    }
}
