/*
 * Runs the main game HUD. Init shows the HUD windows, wires buttons, resource counters, flags and
 * message-bus handlers, and adds child interactors, with flag and message subscriptions tied to
 * CompositeDisposable. Each frame, Tick recomputes energy, then turns a left click that is not
 * over UI into a raycast. A hit resolved to a building opens a storage info panel or a tech card.
 * Init must run before Tick because it fetches the camera entity and registers for ticks.
 */
using System;
using Game.NpcModule;
using Game.QuestModule;
using Game.Structures;
using Game.Structures.UI;
using Game.TimeManagement;
using Game.UI;
using Services;
using UIService;
using UniRx;
using UnityEngine;
using Zenject;

namespace Game
{
    public class UIGameHudInteractor : InteractorService.Interactor, ITickable
    {
        private readonly TickableManager _tickableManager;
        
        private readonly IUIService _uiService;
        private readonly EntityService.EntityStorage _entityStorage;
        private readonly ModelService.IModelStorage _modelStorage;
        private readonly CommandService.ICommandStorage _commandStorage;
        private readonly IFlagsManager _flags;

        /// <summary>
        /// Non-null while the resource tab is open; OnResourceTabClick and CloseResourceTab keep it
        /// in step.
        /// </summary>
        private UIResourceTabInteractor _resourceTabInteractor;
        
        private CameraEntity _cameraEntity;
        
        private UIGameHudWindow _window;

        // блокировка выбора на иконши карты/здания/юнита и т.д
        private bool _isSelectionBlocked = false;

        public UIGameHudInteractor(TickableManager tickableManager, EntityService.EntityStorage entityStorage, ModelService.IModelStorage modelStorage, IUIService uiService, CommandService.ICommandStorage commandStorage, IFlagsManager flags)
        {
            _tickableManager = tickableManager;
            _uiService = uiService;
            _entityStorage = entityStorage;
            _modelStorage = modelStorage;
            _commandStorage = commandStorage;
            _flags = flags;
        }

        public override void Init()
        {
            base.Init();
            
            // Must come first, since every step below that touches _window relies on it.
            PrepareWindows();
            
            // подписка на флаг блокировки выбора селекции
            _flags.GetOrCreateFlagReactiveProperty<BlockSelectionFlag>()
                .Subscribe(x => _isSelectionBlocked = x)
                .AddTo(CompositeDisposable);
            
            // time management
            AddInteractor<UITimeManagementInteractor>().Init();
            
            // quest button
            PrepareQuestButton(_window);

            _window.ButtonsProvider.Subscribe("settings", OpenSettingsWindow);
            

            // провайдер кнопки квест для туториала
            var provider = _commandStorage.Get<GetUiElementProviderCommand>();
            // The quest button's rect is registered under a provider GUID so a tutorial can locate
            // it; the registration's disposable is tied to CompositeDisposable.
            var guid = IRectDataProvider.FormProviderGuid(UIProviderKeys.QuestsButton);
            var rectProvider = new ElementRectProvider(guid, _window.ButtonsProvider.GetButtonRect(UIGameHudWindow.QuestButtonKey));
            provider.RegisterRectProvider(rectProvider).AddTo(CompositeDisposable);

            // resource tab
            _window.ButtonsProvider.Subscribe("resource_tab", OnResourceTabClick);

            var sessionDataContainer = _entityStorage.GetSingleByType<SessionDataContainer>();
            
            // resources counter
            var honey = sessionDataContainer.Currency.Get<float>(SessionDataKeys.EnergyHoney, 0f);
            // The callback writes each honey stat value into the window; energy below is wired the
            // same way.
            AddInteractor<EntityService.StatInteractor>().Init(honey, (stat, _) =>
            {
                _window.SetHoneyResourceCount(stat.Value);
            }, true);
            
            var energy = sessionDataContainer.Currency.Get<float>(SessionDataKeys.Energy, 0f);
            AddInteractor<EntityService.StatInteractor>().Init(energy, (stat, _) =>
            {
                _window.SetEnergyResourceCount(stat.Value);
            }, true);
            
            // shift button
            AddInteractor<UIShiftButtonInteractor>().Init();
            
            // Fetched once here; Tick uses it for the UI hit test and the click ray.
            _cameraEntity = _entityStorage.GetSingleByType<CameraEntity>();
            
            // Registered only after the window and camera entity are set, so Tick can use both.
            _tickableManager.Add(this);
            
            // блокировка кликов по UI
            _flags.GetOrCreateFlagReactiveProperty<UiClicksDisableFlag>()
                .Subscribe(OnUiClicksChanged)
                .AddTo(CompositeDisposable);
            
            // подписки вкладки ресурсов
            var messageBroker = MessageBroker.Default;
            // A hover start adds a pop-up interactor for the hovered resource id, and a hover end
            // removes it by type.
            messageBroker.Receive<UIResourceHoverStartMessage>().Subscribe(message =>
            {
                AddInteractor<UIResourcePopUpInteractor>(message.ResourceId).Init();
            }).AddTo(CompositeDisposable);
            
            messageBroker.Receive<UIResourceHoverEndMessage>().Subscribe(message =>
            {
                RemoveInteractor<UIResourcePopUpInteractor>();
            }).AddTo(CompositeDisposable);
            
            // close resource tab
            messageBroker.Receive<CloseAllModalWindowMessage>().Subscribe(_ => CloseResourceTab()).AddTo(CompositeDisposable);
            
            // quest
            messageBroker.Receive<QuestAppliedMessage>().Subscribe(message =>
            {
                // Adds an active-quest HUD interactor for each applied quest message.
                AddInteractor<UIGameHudActiveQuestInteractor>(message.Quest).Init();
            }).AddTo(CompositeDisposable);
        }

        public void Tick()
        {
            // Runs before the click checks, so energy is refreshed every frame even when selection
            // is blocked.
            CalculatePower();
            
            // выбор заблокирован
            if (!Input.GetMouseButtonDown(0) || _isSelectionBlocked) return;
            
            // не учитывать клику по UI
            if(_cameraEntity.IsPointerOverUIObject()) return;

            // Hits beyond 1000 units are ignored, and nothing opens if the hit isn't resolved to a
            // building.
            var tempRay = _cameraEntity.Camera.ScreenPointToRay(Input.mousePosition);
            if (!Physics.Raycast(tempRay, out var hit, 1000)) return;

            if (!_commandStorage.Get<DefineBuildingCommand>().TryDefineBuilding(hit, out var structure)) return;

            // открыть инфу о хранилище
            if (structure.ModelId.Contains("_storage")
                || structure.ModelId.Contains("_tank"))
            {
                // Model ids containing "_storage" or "_tank" open the storage info panel; any
                // other building opens its tech card.
                AddClosableInteractor<UIStructureInfoInteractor>(structure).Init();
            }
            else // открыть карточку апгрейда техи
            {
                AddClosableInteractor<UITechCardInteractor>(structure, structure.ModelId).Init();
            }
        }

        private void PrepareWindows()
        {
            _uiService.Show<UIGameMarkersWindow>();
            _window = _uiService.Show<UIGameHudWindow>();
            _uiService.Show<UIUrgentWorkWindow>();

            // When CompositeDisposable is disposed, the three windows are hidden in reverse order
            // of showing.
            CompositeDisposable.Add(Disposable.Create(() =>
            {
                _uiService.Hide<UIUrgentWorkWindow>();
                _uiService.Hide<UIGameHudWindow>();
                _uiService.Hide<UIGameMarkersWindow>();
            }));
        }

        private void PrepareQuestButton(UIGameHudWindow window)
        {
            window.ButtonsProvider.Subscribe(UIGameHudWindow.QuestButtonKey, OpenQuestWindow);
            
            var activeQuests = _entityStorage.GetSingleByType<QuestSystemEntity>().ActiveQuests;

            // Keeps the quest button active only while at least one quest is active. The count is
            // also checked once below, because ObserveCountChanged reports only later changes.
            activeQuests.ObserveCountChanged().Subscribe(x =>
            {
                window.ButtonsProvider.Activate(UIGameHudWindow.QuestButtonKey, x != 0);
            }).AddTo(CompositeDisposable);
            
            var isOpen = activeQuests.Count != 0;
            window.ButtonsProvider.Activate(UIGameHudWindow.QuestButtonKey, isOpen);
        }
        
        // Calculate Power
        private void CalculatePower()
        {
            // Recomputes energy from scratch on each call: the SessionCurrencyModel base minus the
            // EnergyConsumption of every StructureEntity among scene entities, written back to
            // session currency. Example: base 100 with consumptions 30 and 25 stores 45.
            // Non-structure entities are skipped, and the result can go below zero.
            var sessionDataContainer = _entityStorage.GetSingleByType<SessionDataContainer>();
            
            var activeStructures = _entityStorage.GetByType<SceneEntity>();
            var currencyData = _modelStorage.GetSingle<SessionCurrencyModel>();
            
            var currentPower = currencyData.Energy;
            
            foreach (var structure in activeStructures)
            {
                if(!(structure is StructureEntity structureEntity)) continue;
                
                var structureData = _modelStorage.GetItem<StructureModel>(structureEntity.ModelId);
                var consumption = structureData.EnergyConsumption;
                currentPower -= consumption;
            }

            sessionDataContainer.Currency.Set(SessionDataKeys.Energy, (float)currentPower);
        }

        private void OnResourceTabClick()
        {
            // A non-null field means the tab is open, so a second click closes it instead of
            // opening another.
            if (_resourceTabInteractor != null)
            {
                CloseResourceTab();
                return;
            }


            _resourceTabInteractor = AddInteractor<UIResourceTabInteractor>();
            _resourceTabInteractor.Init();
        }

        private void CloseResourceTab()
        {
            // Also reached through CloseAllModalWindowMessage; clearing the field keeps the toggle
            // in step.
            RemoveInteractor<UIResourceTabInteractor>();
            _resourceTabInteractor = null;
        }

        private void OpenSettingsWindow()
        {
            AddClosableInteractor<UIHudSettingsInteractor>().Init();
        }

        private void OpenQuestWindow()
        {
            AddClosableInteractor<QuestSelectionWindowInteractor>().Init();
        }

        public override void Dispose()
        {
            base.Dispose();
            _tickableManager.Remove(this);
        }

        /// <summary>
        /// Passes the inverse of the lock flag, so the UI root's graphic raycaster is turned off
        /// while clicks are locked.
        /// </summary>
        private void OnUiClicksChanged(bool isLocked) => _uiService.GetUIRoot.ActivateGraphicRaycaster(!isLocked);
    }
}
