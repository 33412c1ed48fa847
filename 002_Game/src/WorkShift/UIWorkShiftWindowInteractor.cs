using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CommandService;
using Core;
using EntityService;
using Game.Systems;
using Game.Units;
using InteractorService;
using LocalizationService;
using ModelService;
using Services;
using UIService;
using UniRx;
using UnityEngine;

namespace Game.WorkShift
{
    /// <summary>
    /// Fills the schedule window with a row per worker, shift by shift, each row holding a cell per
    /// scheduled work. A row's add button opens the structure selector; picking a structure puts
    /// its service hours right after the worker's last work, and a cell's remove button takes the
    /// work out again. Closes on its close button or on CloseAllModalWindowMessage.
    /// </summary>
    public class UIWorkShiftWindowInteractor : Interactor
    {
        private readonly IUIService _uiService;
        private readonly EntityStorage _entityStorage;
        private readonly IModelStorage _modelStorage;
        private readonly ICommandStorage _commandStorage;
        private readonly ISpriteAssetManager _spriteAssetManager;
        private readonly ILocalization _localization;
        private readonly UIScheduleUnitInfo.Factory _unitInfoFactory;
        private readonly UIScheduleCell.Factory _cellFactory;
        private readonly UIScheduleStructureInfo.Factory _structureInfoFactory;

        /// <summary>
        /// Rows and cells, with their subscriptions and rect providers, are rebuilt after each
        /// change; the selector entries live until the selector closes.
        /// </summary>
        private readonly CompositeDisposable _rowsDisposable = new CompositeDisposable();
        private readonly CompositeDisposable _selectorDisposable = new CompositeDisposable();
        private readonly List<ReactiveCommand> _cellDisposeCommands = new List<ReactiveCommand>();
        private readonly List<ReactiveCommand> _rowDisposeCommands = new List<ReactiveCommand>();
        private readonly List<ReactiveCommand> _selectorDisposeCommands = new List<ReactiveCommand>();

        private UIWorkShiftWindow _window;
        private WorkShiftEntity _workShift;
        private GetUiElementProviderCommand _uiProviderCommand;
        private bool _isDisposed;

        public UIWorkShiftWindowInteractor(
            IUIService uiService,
            EntityStorage entityStorage,
            IModelStorage modelStorage,
            ICommandStorage commandStorage,
            ISpriteAssetManager spriteAssetManager,
            ILocalization localization,
            UIScheduleUnitInfo.Factory unitInfoFactory,
            UIScheduleCell.Factory cellFactory,
            UIScheduleStructureInfo.Factory structureInfoFactory)
        {
            _uiService = uiService;
            _entityStorage = entityStorage;
            _modelStorage = modelStorage;
            _commandStorage = commandStorage;
            _spriteAssetManager = spriteAssetManager;
            _localization = localization;
            _unitInfoFactory = unitInfoFactory;
            _cellFactory = cellFactory;
            _structureInfoFactory = structureInfoFactory;
        }

        public override void Init()
        {
            base.Init();
            _workShift = _entityStorage.GetSingleByType<WorkShiftEntity>();
            _uiProviderCommand = _commandStorage.Get<GetUiElementProviderCommand>();

            _window = _uiService.Show<UIWorkShiftWindow>();
            _window.ActivateStructureSelector(false);
            _window.CloseClick.Subscribe(_ => Dispose()).AddTo(CompositeDisposable);

            FillRows();

            MessageBroker.Default.Receive<CloseAllModalWindowMessage>().Subscribe(_ => Dispose())
                .AddTo(CompositeDisposable);
        }

        private void FillRows()
        {
            for (int shift = 0; shift < _workShift.ShiftsCount; shift++)
            {
                foreach (var unit in _workShift.GetShiftUnits(shift))
                    CreateRow(unit, shift);
            }
        }

        private void CreateRow(UnitEntity unit, int shift)
        {
            var protocol = new UIScheduleUnitInfoProtocol
            {
                Avatar = unit.Stats.Get<Sprite>(UnitEntity.AvatarKey).Value,
                Name = unit.Stats.Get<string>(UnitEntity.NameKey).Value,
                Parent = _window.UnitsContainer,
                DisposeCommand = new ReactiveCommand(),
                AddStructureCommand = new ReactiveCommand(),
                CompositeDisposable = _rowsDisposable,
                ShiftStartTime = _workShift.GetShiftStartTime(shift),
            };
            protocol.AddStructureCommand.Subscribe(_ => OpenStructureSelector(unit)).AddTo(_rowsDisposable);

            var row = _unitInfoFactory.Create(protocol);
            _rowDisposeCommands.Add(protocol.DisposeCommand);

            _uiProviderCommand.RegisterRectProvider(UIProviderKeys.ToWorkerShiftViewKey(unit.Guid),
                row.GetComponent<RectTransform>()).AddTo(_rowsDisposable);
            _uiProviderCommand.RegisterRectProvider(UIProviderKeys.ToWorkshiftAddButtonKey(unit.Guid),
                row.AddButtonRect).AddTo(_rowsDisposable);

            foreach (var work in _workShift.UnitSchedules[unit].Works)
                CreateCell(unit, work, row.CellsContainer);
        }

        private void CreateCell(UnitEntity unit, WorkData work, Transform parent)
        {
            var modelId = work.StructureEntity.ModelId;
            var protocol = new UIScheduleCellProtocol
            {
                RemoveCommand = new ReactiveCommand(),
                DisposeCommand = new ReactiveCommand(),
                CompositeDisposable = _rowsDisposable,
                ServiceTime = work.Duration,
                Parent = parent,
                Color = GetScheduleColor(modelId),
                StructureName = _localization.Get(LocalizationKeys.ToBuildingName(modelId)),
                Sprite = _spriteAssetManager.GetSprite(SpriteKeys.ToBuildingSmallIconName(modelId)),
            };
            protocol.RemoveCommand.Subscribe(_ => RemoveWork(unit, work)).AddTo(_rowsDisposable);

            _cellFactory.Create(protocol);
            _cellDisposeCommands.Add(protocol.DisposeCommand);
        }

        /// <summary>
        /// Lists the built structures that have a production model. The one entry a model gets a
        /// rect provider is the first of that model.
        /// </summary>
        private void OpenStructureSelector(UnitEntity unit)
        {
            ClearSelector();
            _window.ActivateStructureSelector(true);

            var shift = _workShift.GetUnitShiftNumber(unit);
            var startTime = GetNextStartTime(unit);
            var providedModels = new HashSet<string>();

            var structures = _entityStorage.GetSingleByType<EntitiesList<ModularStructure>>()
                .Where(structure => structure.IsConstructed && _modelStorage.HasKey<ProductionModel>(structure.ModelId));
            foreach (var structure in structures)
            {
                var modelId = structure.ModelId;
                var serviceTime = _modelStorage.GetItem<ProductionModel>(modelId).ServiceTime;
                var endTime = startTime + serviceTime;
                // Another worker of the same shift already tends it, or the work would run past
                // the shift's end.
                var hasWorker = _workShift.GetShiftUnits(shift)
                    .Any(other => other != unit && _workShift.UnitSchedules[other].Works.Any(work => work.StructureEntity == structure));
                var hasIntersection = endTime > _workShift.GetShiftEndTime(shift);

                var protocol = new UIScheduleStructureInfoProtocol
                {
                    Name = _localization.Get(LocalizationKeys.ToBuildingName(modelId)),
                    Time = $"{startTime % 24:00}:00 - {endTime % 24:00}:00",
                    CellsCount = serviceTime,
                    HasIntersection = hasIntersection,
                    HasWorker = hasWorker,
                    CanAdd = !hasIntersection && !hasWorker,
                    Color = GetScheduleColor(modelId),
                    StructureSprite = _spriteAssetManager.GetSprite(SpriteKeys.ToBuildingSmallIconName(modelId)),
                    Parent = _window.StructuresContainer,
                    ClickCommand = new ReactiveCommand(),
                    DisposeCommand = new ReactiveCommand(),
                    CompositeDisposable = _selectorDisposable,
                };
                protocol.ClickCommand.Subscribe(_ => AddWork(unit, structure, serviceTime)).AddTo(_selectorDisposable);

                var view = _structureInfoFactory.Create(protocol);
                _selectorDisposeCommands.Add(protocol.DisposeCommand);

                if (providedModels.Add(modelId))
                {
                    _uiProviderCommand.RegisterRectProvider(UIProviderKeys.ToWorkshiftStructureSelectorKey(modelId),
                        view.GetComponent<RectTransform>()).AddTo(_selectorDisposable);
                }
            }
        }

        /// <summary>
        /// Works follow each other from the shift's start, so the next one starts where the
        /// worker's works end, e.g. 8 + 5 = 13 after one 5-hour work in the 8 o'clock shift.
        /// </summary>
        private int GetNextStartTime(UnitEntity unit)
        {
            var shiftStart = _workShift.GetShiftStartTime(_workShift.GetUnitShiftNumber(unit));
            return shiftStart + _workShift.UnitSchedules[unit].Works.Sum(work => work.Duration);
        }

        /// <summary>
        /// The window is redrawn before the schedule is set, because a SchedulesChanged handler
        /// may close the window.
        /// </summary>
        private void AddWork(UnitEntity unit, ModularStructure structure, int serviceTime)
        {
            var schedule = _workShift.UnitSchedules[unit];
            schedule.Works.Add(new WorkData
            {
                StructureEntity = structure,
                // Hours are matched against the hour of the day, so a night work is kept as 0-23.
                StartTime = GetNextStartTime(unit) % 24,
                Duration = serviceTime,
            });

            ClearSelector();
            RedrawRows();
            _workShift.SetSchedule(unit, schedule);
        }

        /// <summary>
        /// The works after the removed one move up, so the schedule stays without gaps.
        /// </summary>
        private void RemoveWork(UnitEntity unit, WorkData work)
        {
            var schedule = _workShift.UnitSchedules[unit];
            schedule.Works.Remove(work);

            var startTime = _workShift.GetShiftStartTime(_workShift.GetUnitShiftNumber(unit));
            for (int i = 0; i < schedule.Works.Count; i++)
            {
                var shifted = schedule.Works[i];
                shifted.StartTime = startTime % 24;
                schedule.Works[i] = shifted;
                startTime += shifted.Duration;
            }

            ClearSelector();
            RedrawRows();
            _workShift.SetSchedule(unit, schedule);
        }

        /// <summary>
        /// ScheduleColor keeps the table's "#RRGGBB" text; it is read as the tables' Color cells
        /// are.
        /// </summary>
        private Color GetScheduleColor(string modelId)
        {
            var cells = new Hashtable { { "ScheduleColor", _modelStorage.GetItem<ProductionModel>(modelId).ScheduleColor } };
            cells.TryGetValue("ScheduleColor", out Color color);
            return color;
        }

        private void RedrawRows()
        {
            ClearRows();
            FillRows();
        }

        /// <summary>
        /// Cells go back to their pool before the rows that hold them; each DisposeCommand runs
        /// before the container that holds its subscription is cleared.
        /// </summary>
        private void ClearRows()
        {
            foreach (var command in _cellDisposeCommands)
                command.Execute();
            foreach (var command in _rowDisposeCommands)
                command.Execute();

            _cellDisposeCommands.Clear();
            _rowDisposeCommands.Clear();
            _rowsDisposable.Clear();
        }

        private void ClearSelector()
        {
            foreach (var command in _selectorDisposeCommands)
                command.Execute();

            _selectorDisposeCommands.Clear();
            _selectorDisposable.Clear();
            _window.ActivateStructureSelector(false);
        }

        /// <summary>
        /// Runs once: the close button, the close-all message and the parent's removal can each
        /// call it.
        /// </summary>
        public override void Dispose()
        {
            if (_isDisposed)
                return;
            _isDisposed = true;

            ClearSelector();
            ClearRows();
            _uiService.Hide<UIWorkShiftWindow>();
            base.Dispose();
        }
    }
}
