/*
 * Drives a StateMachine made by a Zenject container through test states that write to a shared
 * log, firing triggers through an SMTriggerBroker handed to the machine. Assertions check the
 * order of Enter, Exit and Update entries. Because Log is bound AsSingle, every state writes to
 * the same list. Other states add subscriptions to their CompositeDisposable and interactors with
 * AddInteractor, and the tests check exactly when leaving a state releases them.
 */
using System.Collections.Generic;
using InteractorService;
using StateMachineService;
using UniRx;
using UnityEngine;
using Xunit;
using Zenject;

namespace Game.Tests
{
    public class StateMachineServiceTests
    {
        /// <summary>
        /// A type of its own, so the container can bind and inject this one list into every state.
        /// </summary>
        public class Log : List<string>
        {
        }

        public abstract class LoggedState : State
        {
            protected readonly Log Log;
            protected LoggedState(Log log) => Log = log;
            /// <summary>
            /// Uses the runtime type's name, so entries written by the shared base methods say
            /// which state ran.
            /// </summary>
            public override void Enter(params object[] args) => Log.Add(GetType().Name + ".Enter");
            public override void Exit() => Log.Add(GetType().Name + ".Exit");
        }

        public class IdleState : LoggedState
        {
            public IdleState(Log log) : base(log)
            {
            }
        }

        public class MoveState : LoggedState
        {
            public MoveState(Log log) : base(log)
            {
            }

            public override void Update() => Log.Add("MoveState.Update");
        }

        /// <summary>
        /// Leaves as soon as it is entered, as the game's LoadState does.
        /// </summary>
        public class LoadState : LoggedState
        {
            public LoadState(Log log) : base(log)
            {
            }

            public override void Enter(params object[] args)
            {
                base.Enter(args);
                // Fires move while still inside Enter. The expected log shows the machine exits
                // this state and enters MoveState before Change returns.
                SMTriggerBroker.TriggerFire(new SMTrigger("move"));
            }
        }

        public class HudInteractor : Interactor
        {
            public bool IsDisposed;
            /// <summary>
            /// Only records the call, so a test can see whether leaving a state disposed its
            /// interactor.
            /// </summary>
            public override void Dispose() => IsDisposed = true;
        }

        public class HudState : LoggedState
        {
            public HudInteractor Hud;

            public HudState(Log log) : base(log)
            {
            }

            public override void Enter(params object[] args) => Hud = AddInteractor<HudInteractor>();
            /// <summary>
            /// Clear here is what disposes the interactor added in Enter, as
            /// ClearDisposesTheStatesInteractors checks.
            /// </summary>
            public override void Exit() => Clear();
        }

        /// <summary>
        /// Subscribes and adds an interactor in Enter, and leaves them to the machine.
        /// </summary>
        public class WatchState : LoggedState
        {
            public readonly Subject<Unit> Ticks = new Subject<Unit>();
            public HudInteractor Hud;

            public WatchState(Log log) : base(log)
            {
            }

            public override void Enter(params object[] args)
            {
                // AddTo ties the subscription to the state's CompositeDisposable. Exit is empty,
                // so only the machine's release ends it.
                Ticks.Subscribe(_ => Log.Add("WatchState.Tick")).AddTo(CompositeDisposable);
                Hud = AddInteractor<HudInteractor>();
            }

            public override void Exit()
            {
            }
        }

        /// <summary>
        /// Runs what the test gives it in its Enter.
        /// </summary>
        public class ProbeState : LoggedState
        {
            public System.Action Entered;

            public ProbeState(Log log) : base(log)
            {
            }

            /// <summary>
            /// Throws a NullReferenceException if the state is entered before a test sets Entered.
            /// </summary>
            public override void Enter(params object[] args) => Entered();
        }

        private readonly DiContainer _container;
        private readonly Log _log;
        /// <summary>
        /// The same instance is given to the machine, so triggers fired on it reach the machine.
        /// </summary>
        private readonly SMTriggerBroker _broker = new SMTriggerBroker();
        private readonly StateMachine _machine;

        public StateMachineServiceTests()
        {
            EngineLoop.Reset();
            _container = new DiContainer();
            _container.Bind<Log>().AsSingle();
            _log = _container.Resolve<Log>();
            // Instantiate passes the broker as an extra argument and injects the rest, the Log
            // included, from the container.
            _machine = _container.Instantiate<StateMachine>(new object[] { _broker });
            // AddTrigger returns the state, so it is added inline. Its key, idle or move, is what
            // a fired trigger has to match.
            _machine.Add(_container.Instantiate<IdleState>().AddTrigger(new SMTrigger("idle")));
            _machine.Add(_container.Instantiate<MoveState>().AddTrigger(new SMTrigger("move")));
        }

        [Fact]
        public void AFiredTriggerSwitchesToTheStateAddedWithItsKey()
        {
            _machine.Change<IdleState>();
            // IdleState exits before MoveState enters, giving the three entries below in order.
            _broker.TriggerFire(new SMTrigger("move"));

            Assert.Equal(new[] { "IdleState.Enter", "IdleState.Exit", "MoveState.Enter" }, _log);
        }

        [Fact]
        public void AnUnknownTriggerIsIgnored()
        {
            _machine.Change<IdleState>();
            // No state was added with disable, so nothing exits and nothing enters.
            _broker.TriggerFire(new SMTrigger("disable"));

            Assert.Equal(new[] { "IdleState.Enter" }, _log);
        }

        [Fact]
        public void ATriggerFiredFromEnterLeavesTheStateAtOnceAndTheNewStateIsUpdated()
        {
            _machine.Add(_container.Instantiate<LoadState>());

            _machine.Change<LoadState>();
            // One loop step runs Update on the current state, which by then is MoveState.
            EngineLoop.Step();

            Assert.Equal(new[] { "LoadState.Enter", "LoadState.Exit", "MoveState.Enter", "MoveState.Update" }, _log);
        }

        [Fact]
        public void ClearDisposesTheStatesInteractors()
        {
            var hudState = _container.Instantiate<HudState>();
            _machine.Add(hudState);
            _machine.Change<HudState>();

            // Leaving HudState calls its Exit, and so Clear.
            _machine.Change<IdleState>();

            Assert.True(hudState.Hud.IsDisposed);
        }

        [Fact]
        public void AStateLeftByATriggerOrChangeIsReleasedAndWorksAgainOnReentry()
        {
            var watch = _container.Instantiate<WatchState>();
            _machine.Add(watch.AddTrigger(new SMTrigger("watch")));
            _machine.Change<WatchState>();
            var firstHud = watch.Hud;

            // Leaving through a trigger releases the subscription, so the tick below is not
            // logged, and disposes the first interactor.
            _broker.TriggerFire(new SMTrigger("idle"));
            watch.Ticks.OnNext(Unit.Default);
            Assert.True(firstHud.IsDisposed);

            // Re-entry subscribes anew, so this tick is logged. Leaving through Change then
            // releases it again, so the last tick is not logged, giving one tick in all.
            _broker.TriggerFire(new SMTrigger("watch"));
            watch.Ticks.OnNext(Unit.Default);
            _machine.Change<IdleState>();
            watch.Ticks.OnNext(Unit.Default);

            Assert.Single(_log, "WatchState.Tick");
            Assert.True(watch.Hud.IsDisposed);
        }

        [Fact]
        public void TheStateEnteredStillSeesWhatTheLeftStateHoldsWhichIsReleasedAfterItsEnter()
        {
            var watch = _container.Instantiate<WatchState>();
            _machine.Add(watch);
            var probe = _container.Instantiate<ProbeState>();
            _machine.Add(probe);
            _machine.Change<WatchState>();
            // Runs inside ProbeState's Enter, after WatchState has exited but before it is
            // released, so this tick is logged and the interactor is not yet disposed.
            probe.Entered = () =>
            {
                watch.Ticks.OnNext(Unit.Default);
                Assert.False(watch.Hud.IsDisposed);
            };

            _machine.Change<ProbeState>();
            // By the time Change returns the release is done, so this tick is not logged.
            watch.Ticks.OnNext(Unit.Default);

            Assert.Single(_log, "WatchState.Tick");
            Assert.True(watch.Hud.IsDisposed);
        }

        [Fact]
        public void AStateChangedToWhileCurrentKeepsWhatItsNewEnterAdds()
        {
            var watch = _container.Instantiate<WatchState>();
            _machine.Add(watch);
            _machine.Change<WatchState>();
            var firstHud = watch.Hud;

            // Changing to the current state exits and re-enters it. The first interactor is
            // disposed, but the subscription and interactor made by the new Enter survive, so the
            // one tick is logged.
            _machine.Change<WatchState>();
            watch.Ticks.OnNext(Unit.Default);

            Assert.Single(_log, "WatchState.Tick");
            Assert.True(firstHud.IsDisposed);
            Assert.False(watch.Hud.IsDisposed);
        }
    }
}
