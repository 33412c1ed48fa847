/*
 * Plays a booted game with the tutorial skipped and follows its units through the idle room, shift
 * changes, urgent construction and scheduled service. Tests place crushers or belts with
 * CreateStructureCommand, press UI buttons found by object name, and use Frames.Until with a frame
 * limit to run until units or structures reach the expected state. The clock tests raise the time
 * scale to reach a game hour quickly, then set it back to 1 so the hour change itself happens at
 * normal speed.
 */
using System.Linq;
using CommandService;
using EntityService;
using Game.IdleRoom;
using Game.Structures.UI;
using Game.Systems;
using Game.TimeManagement;
using Game.Units;
using Game.WorkShift;
using Services;
using TMPro;
using UIService;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zenject;

namespace Game.Tests
{
    /// <summary>
    /// Jobs 13 and 19 and the workers of a started game: units come from the new progress, walk
    /// into the idle room, build on the urgent marker and service their scheduled structures.
    /// </summary>
    public class UnitsTests
    {
        /// <summary>
        /// Model id of the structure that most tests place.
        /// </summary>
        private const string Crusher = "limestone_crusher";

        private readonly DiContainer _container;
        private readonly EntityStorage _entities;
        private readonly WorkShiftEntity _workShift;

        public UnitsTests()
        {
            var game = StartedGame.Boot();
            // Added after Boot but before Play, so gameplay starts without the tutorial.
            game.Resolve<IFlagsManager>().AddFlag<SkipTutorialFlag>();
            game.Play();
            _container = game.Container;
            _entities = _container.Resolve<EntityStorage>();
            // The one work shift entity. UnitSchedules holds every unit, and GetCurrentUnits the
            // units of the shift on duty.
            _workShift = _entities.GetSingleByType<WorkShiftEntity>();
        }

        [Fact]
        public void AStartedGameHasItsUnitsStandingInTheIdleRoom()
        {
            var room = GameObject.FindWithTag("IdleRoom").GetComponent<Game.IdleRoom.IdleRoomView>();
            var onShift = _workShift.GetCurrentUnits().ToArray();
            // The units with a schedule that are not on the current shift.
            var offShift = _workShift.UnitSchedules.Keys.Except(onShift).ToArray();

            // Four units in all, with at least one of them on duty.
            Assert.Equal(4, _workShift.UnitSchedules.Count);
            Assert.NotEmpty(onShift);
            // Within 6000 frames every unit on shift must be idle, with its agent less than 1 unit
            // from the room's centre.
            Frames.Until(() => onShift.All(unit => unit.Stats.Get<bool>(UnitEntity.IsIdle).Value
                && Vector3.Distance(Agent(unit).position, room.Center.position) < 1f), 6000);
            // The other shift walks out through the exit and is hidden.
            Frames.Until(() => offShift.All(unit => !unit.Transform.gameObject.activeSelf), 6000);
        }

        [Fact]
        public void AtTheShiftsEndHourItsUnitsWalkOutAndTheOtherShiftComesIn()
        {
            var room = _entities.GetSingleByType<IdleRoomEntity>();
            var leaving = _workShift.GetCurrentUnits().ToArray();
            var arriving = _workShift.UnitSchedules.Keys.Except(leaving).ToArray();
            var clock = _entities.GetSingleByType<GameTimeEntity>().Stats;
            var changes = 0;
            // Counts ShiftChangedMessage on the static broker. The subscription ends with the
            // test.
            using var subscription = MessageBroker.Default.Receive<ShiftChangedMessage>().Subscribe(_ => changes++);

            // GameTimeSystem runs the clock from its own total, so the game's time scale moves it:
            // a game minute a frame from 09:00 to 19:59, then normal speed into 20:00.
            var time = _container.Resolve<ITime>();
            time.SetTimeScale(60);
            // Day 1 at 19:59, the last game minute before the shift change at 20:00.
            Frames.Until(() => clock.Get<System.TimeSpan>(GameTimeEntity.GameTimeValue).Value == new System.TimeSpan(1, 19, 59, 0), 1000);
            time.SetTimeScale(1);
            // No change yet, and shift 0 is still on duty.
            Assert.Equal((0, 0), (changes, _workShift.CurrentShift));

            // At normal speed the last minute passes within 120 frames, raising one change and
            // putting shift 1 on duty at hour 20.
            Frames.Until(() => changes == 1, 120);
            Assert.Equal((20, 1), (clock.Get<int>(GameTimeEntity.GameTimeHour).Value, _workShift.CurrentShift));
            // Every leaving unit's move target is the room's exit.
            Assert.All(leaving, unit => Assert.Equal(room.GetExitPosition(), unit.Stats.Get<Vector3>(UnitEntity.MoveTarget).Value));
            // Then the leaving units are hidden and the arriving ones are active, idle and less
            // than 1 unit from the room position.
            Frames.Until(() => leaving.All(unit => !unit.Transform.gameObject.activeSelf)
                && arriving.All(unit => unit.Transform.gameObject.activeSelf && unit.Stats.Get<bool>(UnitEntity.IsIdle).Value
                    && Vector3.Distance(Agent(unit).position, room.GetRoomPosition()) < 1f), 6000);
            // Still one change after all that walking, so the shift did not change twice.
            Assert.Equal(1, changes);
        }

        [Fact]
        public void TheUrgentMarkerSendsAUnitThatConstructsTheBuilding()
        {
            var structure = PlaceCrusher(instantConstruction: false);
            // Without instant construction the crusher starts in the Constructing state.
            Assert.Equal(ModularStructureStateId.Constructing, State(structure));

            var urgentWindow = _container.Resolve<IUIService>().Get<UIUrgentWorkWindow>();
            // Opens the urgent marker's unit list. Pressing the first unit button below then
            // assigns that unit to the structure.
            Click(urgentWindow.GetComponentsInChildren<UIUrgentView>().Single(), "button");
            var unitButton = Object.FindObjectsOfType<UIUnitButton>().First();
            Click(unitButton, "button");

            var worker = _entities.GetSingleByType<Systems.UrgentWorkEntity>().WorkingUnits[structure];
            // The assigned worker is one of the units on the current shift.
            Assert.Contains(worker, _workShift.GetCurrentUnits());
            // Walking there, then one game minute a tick for ConstructionTime (10) minutes.
            Frames.Until(() => State(structure) == ModularStructureStateId.Active, 20000);
            Assert.True(structure.IsConstructed);
        }

        [Fact]
        public void AUnitThatHasWorkedWalksOnToTheNextStructureOfTheChain()
        {
            // Two chained crushers four cells apart, both left unbuilt.
            var first = PlaceCrusher(instantConstruction: false, new Vector2Int(9, 11), chained: true);
            var second = PlaceCrusher(instantConstruction: false, new Vector2Int(9, 15), chained: true);

            Click(_container.Resolve<IUIService>().Get<UIUrgentWorkWindow>().GetComponentsInChildren<UIUrgentView>().Single(), "button");
            // Only one unit is sent, so the second crusher can be finished only by that unit
            // moving on to it.
            Click(Object.FindObjectsOfType<UIUnitButton>().First(), "button");

            Frames.Until(() => first.IsConstructed, 20000);
            Frames.Until(() => second.IsConstructed, 20000);
        }

        [Fact]
        public void AStructureAddedToAWorkersScheduleIsServicedByThatWorkerInItsHours()
        {
            var structure = PlaceCrusher(instantConstruction: true);
            // The busy module records which unit is serving the structure.
            var busy = (BusyModule)structure.Modules[StructureModuleType.Busy];
            // The first unit in the current shift's schedule.
            var worker = _workShift.GetCurrentSchedule().Keys.First();

            var ui = _container.Resolve<IUIService>();
            // Opens the work shift window and finds the schedule row whose label shows this
            // worker's name.
            Click(ui.Get<UIWorkShiftButtonWindow>(), "button");
            var workerName = worker.Stats.Get<string>(UnitEntity.NameKey).Value;
            var row = Object.FindObjectsOfType<UIScheduleUnitInfo>()
                .Single(view => view.GetComponentsInChildren<TextMeshProUGUI>().Any(text => text.text == workerName));
            Click(row, "addButton");
            // Adds the one structure offered to that worker's schedule.
            Click(Object.FindObjectsOfType<UIScheduleStructureInfo>().Single(), "button");

            // The shift starts at 8 and the game at 9, so the crusher's 5 service hours run now.
            var work = _workShift.UnitSchedules[worker].Works.Single();
            Assert.Equal((8, 5), (work.StartTime, work.Duration));
            // Inside those hours the worker becomes busy and is recorded as the busy module's
            // unit.
            Frames.Until(() => worker.Stats.Get<bool>(UnitEntity.IsBusy).Value, 6000);
            Assert.Same(worker, busy.AssignedUnitEntity);
        }

        [Fact]
        public void ANightShiftsWorkPastMidnightKeepsItsWorkerAfterMidnight()
        {
            var busy = (BusyModule)PlaceCrusher(instantConstruction: true).Modules[StructureModuleType.Busy];
            // A unit of shift 1, the night shift.
            var worker = _workShift.GetShiftUnits(1).First();
            var schedule = _workShift.UnitSchedules[worker];
            // The night shift starts at 20, so a work three hours in starts at 23 and runs past midnight.
            schedule.Works.Add(new WorkData { StructureEntity = busy.Structure, StartTime = 23, Duration = 5 });
            // Applies the edited schedule to the work shift.
            _workShift.SetSchedule(worker, schedule);

            var time = _container.Resolve<ITime>();
            // At 60 times speed the clock runs past 20:00 and midnight to hour 1 within 1200
            // frames. The work runs from 23 for 5 hours to 4, so hour 1 falls inside it.
            time.SetTimeScale(60);
            Frames.Until(() => _entities.GetSingleByType<GameTimeEntity>().Stats.Get<int>(GameTimeEntity.GameTimeHour).Value == 1, 1200);
            time.SetTimeScale(1);

            // After the day rolls over the worker still holds the structure.
            Assert.Same(worker, busy.AssignedUnitEntity);
        }

        [Fact]
        public void AnUrgentMarkerDemolishedWithItsUnitListOpenReleasesTheListsButtons()
        {
            var commands = _container.Resolve<ICommandStorage>();
            var cell = new Vector2Int(25, 25);
            // A belt placed without instant construction, so an urgent marker shows for it.
            commands.Get<CreateStructureCommand>().Execute(new CreateStructureCommand.StructureCreatingProtocol
            {
                ModelId = StructureKeys.ConveyorBelt, InitialCellPos = cell, Orientation = CellSide.Forward
            });
            Click(_container.Resolve<IUIService>().Get<UIUrgentWorkWindow>().GetComponentsInChildren<UIUrgentView>().Single(), "button");
            // While the list is open, each unit on duty has a worker button registered under a key
            // made from its Guid.
            var keys = _workShift.GetCurrentUnits().Select(unit => UIProviderKeys.ToConstructionWorkerButtonProviderKey(unit.Guid)).ToArray();
            Assert.All(keys, key => Assert.NotNull(commands.Get<GetUiElementProviderCommand>().GetRectProvider(key)));

            // Demolishes the cell while the marker's unit list is still open.
            commands.Get<DemolishStructuresCommand>().ClearCell(cell);

            Assert.All(keys, key => Assert.Null(commands.Get<GetUiElementProviderCommand>().GetRectProvider(key)));
        }

        /// <summary>
        /// Places a crusher facing Forward at the given cell, (9, 11) by default, and returns it as
        /// a ModularStructure.
        /// </summary>
        private ModularStructure PlaceCrusher(bool instantConstruction, Vector2Int? cell = null, bool chained = false)
        {
            var commands = _container.Resolve<ICommandStorage>();
            return (ModularStructure)commands.Get<CreateStructureCommand>().Execute(new CreateStructureCommand.StructureCreatingProtocol
            {
                ModelId = Crusher,
                InitialCellPos = cell ?? new Vector2Int(9, 11),
                Orientation = CellSide.Forward,
                InstantConstruction = instantConstruction,
                IsChained = chained,
                ChainedCount = 2,
            });
        }

        /// <summary>
        /// The structure's current state id, read from the StatesModule held under the Controller
        /// slot.
        /// </summary>
        private static ModularStructureStateId State(ModularStructure structure) =>
            ((StatesModule)structure.Modules[StructureModuleType.Controller]).StateProperty.Value;

        /// <summary>
        /// The unit's agent is what walks; on the unit's prefab it is the view's own object.
        /// </summary>
        private static Transform Agent(UnitEntity unit) => unit.Stats.Get<UnitView>(UnitEntity.ViewKey).Value.AIPath.transform;

        /// <summary>
        /// Invokes the first button under parent whose object has the given name. First throws if
        /// there is none.
        /// </summary>
        private static void Click(Component parent, string name) =>
            parent.GetComponentsInChildren<Button>().First(button => button.gameObject.name == name).onClick.Invoke();
    }
}
