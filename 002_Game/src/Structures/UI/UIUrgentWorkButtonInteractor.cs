/*
 * Puts an urgent-work button on screen at the position of the first non-null structure in a set.
 * Clicking the button toggles a list of buttons for the units on the current work shift. Picking a
 * unit hands urgent work on every structure in the set to that unit. Init must run before anything
 * else, because it builds the view; if the set holds no non-null structure, the interactor
 * disposes itself and the view stays null. Subscriptions tied to the view go to the inherited
 * CompositeDisposable, while those of the open unit list go to _disposables.
 */
using System.Linq;
using System.Collections.Generic;
using UniRx;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Game.Units;
using Game.Systems;


namespace Game.Structures.UI
{
    public class UIUrgentWorkButtonInteractor : InteractorService.Interactor
    {
        private readonly UIService.IUIService _uiService;
        private readonly UIUrgentView.Factory _urgentButtonFactory;
        private readonly UIUnitButton.Factory _unitButtonFactory;
        private readonly EntityService.EntityStorage _entityStorage;
        private readonly Services.ISpriteAssetManager _spriteAssetManager;
        private readonly CommandService.ICommandStorage _commandStorage;

        private Sprite _sprite;
        private UIUrgentView _urgentView;
        private HashSet<StructureEntity> _structureList;
        /// <summary>
        /// Holds only the subscriptions of the currently open unit list; ClearUnitButtons empties
        /// it each time the list closes.
        /// </summary>
        private CompositeDisposable _disposables = new CompositeDisposable();
        /// <summary>
        /// Kept so ClearUnitButtons can execute each button's DisposeCommand, which releases that
        /// button's rect provider.
        /// </summary>
        private List<UIUnitButtonProtocol> _buttonsProtocols = new List<UIUnitButtonProtocol>();
        /// <summary>
        /// True while the unit list is shown; ActivateUnitsButton uses it to decide between opening
        /// and closing.
        /// </summary>
        private bool _isOpen;
        private bool _needAnimate;

        public UIUrgentWorkButtonInteractor(UIService.IUIService uiService,
        UIUrgentView.Factory urgentButtonFactory,
        EntityService.EntityStorage entityStorage,
        UIUnitButton.Factory unitButtonFactory,
        Services.ISpriteAssetManager spriteAssetManager,
        CommandService.ICommandStorage commandStorage,
        HashSet<StructureEntity> structureList,
        Sprite sprite)
        {
            _uiService = uiService;
            _urgentButtonFactory = urgentButtonFactory;
            _structureList = structureList;
            _sprite = sprite;
            _entityStorage = entityStorage;
            _unitButtonFactory = unitButtonFactory;
            _spriteAssetManager = spriteAssetManager;
            _commandStorage = commandStorage;
        }

        /// <summary>
        /// The flag is read only when InitUrgentWorkView builds the view protocol, so it must be
        /// set before Init to take effect.
        /// </summary>
        public void SetAnimation(bool value)
        {
            _needAnimate = value;
        }

        public override void Init()
        {
            _urgentView = InitUrgentWorkView();
        }

        private UIUrgentView InitUrgentWorkView()
        {
            var structure = GetFirstValidStructure();

            // With no usable structure the interactor disposes itself and Init stores null, which
            // is why ClearUnitButtons and Dispose reach the view through ?.
            if (structure == null)
            {
                Dispose();
                return null;
            }

            var protocol = new UrgentButtonProtocol()
            {
                ClickCommand = new ReactiveCommand(),
                OnDisposeCommand = new ReactiveCommand(),
                Parent = _uiService.Get<UIUrgentWorkWindow>().transform,
                Position = structure.Transform.position,
                Camera = _entityStorage.GetSingleByType<CameraEntity>().Camera,
                Sprite = _sprite,
                NeedAnimate = _needAnimate

            };

            // Goes to the inherited CompositeDisposable rather than _disposables, so clicks keep
            // working after the unit list is cleared.
            protocol.ClickCommand.Subscribe(_ => ActivateUnitsButton()).AddTo(CompositeDisposable);
            _urgentView = _urgentButtonFactory.Create(protocol);

            // The key comes from the first structure's Guid; both the rect provider and the
            // structure binding below are registered under it.
            var key = UIProviderKeys.ToUrgentButtonKey(structure.Guid);
            var rectProvider = _commandStorage
                .Get<GetUiElementProviderCommand>()
                .RegisterRectProvider(key, _urgentView.GetComponent<RectTransform>());

            protocol.OnDisposeCommand.Subscribe(_ => rectProvider.Dispose()).AddTo(CompositeDisposable);

            var constructListEntity = _entityStorage.GetSingleByType<ConstructionBindsListEntity>();
            // Null entries are dropped and a new list is passed, so the binding never receives the
            // null slots of the set.
            var subscription = constructListEntity.BindStructureToButton(
                _structureList.Where(str => str != null).ToList(),
                key
            );

            // Like the rect provider, the binding is released only when the view executes
            // OnDisposeCommand.
            protocol.OnDisposeCommand.Subscribe(_ => subscription.Dispose()).AddTo(CompositeDisposable);

            return _urgentView;
        }

        /// <summary>
        /// HashSet enumeration order is unspecified, so "first" means whichever non-null entry
        /// enumeration yields first; null when all are null or the set is empty.
        /// </summary>
        private StructureEntity GetFirstValidStructure()
        {
            foreach (var str in _structureList)
            {
                if (str != null) return str;
            }


            return null;
        }

        private StructureEntity GetFirstConstructStructure()
        {
            foreach (var str in _structureList)
            {
            
                if (str != null)
                {
                    var modularStructure = str as ModularStructure;
                    var controller = modularStructure.Modules[StructureModuleType.Controller] as StatesModule;
                    if (controller.StateProperty.Value == ModularStructureStateId.Constructing) return str;
                }
            }


            return null;
        }



        private void ActivateUnitsButton()
        {
            if (_isOpen)
            {
                ClearUnitButtons();
            }
            else
            {
                // The message is published before this list subscribes to it below, so it closes
                // other open windows but not the list being opened here.
                MessageBroker.Default.Publish(default(CloseAllModalWindowMessage));
                _isOpen = true;
                _urgentView.ActivateUnitsContainer(true);

                var workShiftEntity = _entityStorage.GetSingleByType<WorkShift.WorkShiftEntity>();
                var urgentWorkEntity = _entityStorage.GetSingleByType<UrgentWorkEntity>();

                var registerRectProviderCommand = _commandStorage.Get<GetUiElementProviderCommand>();

                var units = workShiftEntity.GetCurrentUnits();
                foreach (var unit in units)
                {
                    // IsSelected is true only for the unit that UrgentWorkEntity already records
                    // as working on the first valid structure.
                    var buttonProtocol = new UIUnitButtonProtocol()
                    {
                        ClickCommand = new ReactiveCommand(),
                        DisposeCommand = new ReactiveCommand(),
                        UnitId = unit.Guid,
                        Disposable = CompositeDisposable,
                        Parent = _urgentView.UnitsContainer,
                        UnitSprite = unit.Stats.Get<Sprite>("unit_avatar_key").Value,
                        ActionSprite = unit.Stats.Get<Sprite>("unit_action_type_sprite", null),
                        UnitName = unit.Stats.Get<string>("unit_name_key").Value,
                        IsSelected = urgentWorkEntity.WorkingUnits.TryGetValue(GetFirstValidStructure(), out var workingUnit) && workingUnit == unit,
                        BubbleState = UnitBubbleState.FirstClick,
                    };

                    // Kept in _disposables, so the click handler is removed as soon as the list
                    // closes.
                    buttonProtocol.ClickCommand.Subscribe(_ => SelectedUnit(unit)).AddTo(_disposables);

                    var unitButton = _unitButtonFactory.Create(protocol: buttonProtocol);
                    _buttonsProtocols.Add(buttonProtocol);

                    var providerKey = UIProviderKeys.ToConstructionWorkerButtonProviderKey(unit.Guid);
                    var provider = registerRectProviderCommand.RegisterRectProvider(
                        providerKey,
                        unitButton.GetComponent<RectTransform>());

                    // The provider is released when ClearUnitButtons executes this DisposeCommand.
                    buttonProtocol.DisposeCommand.Subscribe(_ => provider.Dispose()).AddTo(_disposables);


                    // Any later close-all message closes this list; the subscription ends with the
                    // _disposables clear.
                    MessageBroker
                        .Default
                        .Receive<CloseAllModalWindowMessage>()
                        .Subscribe(_ => ClearUnitButtons())
                        .AddTo(_disposables);


                }
            }
        }

        /// <summary>
        /// Passes a copy of the structure set, so later changes to _structureList do not alter the
        /// recorded urgent work, then closes the list.
        /// </summary>
        private void SelectedUnit(UnitEntity unit)
        {
            var urgentWorkEntity = _entityStorage.GetSingleByType<UrgentWorkEntity>();
            urgentWorkEntity.SetUrgentWork(new UrgentWorkData()
            {
                Structures = new List<StructureEntity>(_structureList),
                CurrentUnit = unit
            });

            ClearUnitButtons();
        }

        /// <summary>
        /// The DisposeCommands run before _disposables.Clear because the subscriptions that release
        /// providers live in _disposables. A second call finds an empty list and only hides the
        /// container again.
        /// </summary>
        private void ClearUnitButtons()
        {
            _isOpen = false;
            foreach (var buttonProtocol in _buttonsProtocols)
            {
                buttonProtocol.DisposeCommand.Execute();
            }

            _buttonsProtocols.Clear();
            _urgentView?.ActivateUnitsContainer(false);
            _disposables.Clear();
        }


        /// <summary>
        /// Moves only the on-screen button; the key and the bindings made in Init keep the original
        /// structure set.
        /// </summary>
        public void UpdateTarget(StructureEntity newTarget)
        {
            _urgentView.UpdatePosition(newTarget.Transform.position);
        }

        public override void Dispose()
        {
            // The list is cleared first, so its buttons' provider releases run before
            // _disposables drops them.
            ClearUnitButtons();
            _disposables.Clear();
            // The view is despawned after the unit list is gone, and base disposal then ends the
            // click and view-lifetime subscriptions.
            _urgentView?.Despawn(); 
            base.Dispose();
        }
    }
}
