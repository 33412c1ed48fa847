/*
 * Tests the Interactor lifetime rules: how a parent adds, closes, removes and disposes its
 * children and subscriptions. A parent built through a fresh Zenject container is given small
 * Child interactors. Every Init, Dispose, callback and event writes to one static log, so each
 * test asserts the exact order of those calls.
 */
using System;
using System.Collections.Generic;
using InteractorService;
using UniRx;
using Xunit;
using Zenject;

namespace Game.Tests
{
    public class InteractorTests
    {
        /// <summary>
        /// Static so that children and disposables can write to it; it is shared by every test
        /// instance, so the constructor clears it first.
        /// </summary>
        private static readonly List<string> Log = new List<string>();

        public class Parent : Interactor
        {
            public void RemoveChild() => RemoveInteractor<Child>();

            /// <summary>
            /// The disposable is added to the parent's CompositeDisposable and logs when that
            /// collection disposes it.
            /// </summary>
            public void AddSubscription() => Disposable.Create(() => Log.Add("subscription")).AddTo(CompositeDisposable);
        }

        public class Child : Interactor
        {
            /// <summary>
            /// Tests rename instances so the log tells them apart.
            /// </summary>
            public string Name = "child";

            public override void Init() => Log.Add(Name + ".Init");

            public override void Dispose()
            {
                Log.Add(Name + ".Dispose");
                // Logs before the base dispose, so the entry appears even if the base removes the
                // child.
                base.Dispose();
            }
        }

        public class OtherChild : Child
        {
        }

        private readonly Parent _parent;

        public InteractorTests()
        {
            Log.Clear();
            // Instantiated through a container so the parent gets its injections.
            _parent = new DiContainer().Instantiate<Parent>();
        }

        [Fact]
        public void OnlyTheTypeAndCallbackClosableOverloadsInitTheChild()
        {
            // Neither the plain add nor the no-argument closable add calls Init.
            _parent.AddInteractor<Child>();
            _parent.AddClosableInteractor<Child>();
            Assert.Empty(Log);

            _parent.AddClosableInteractor<Child>(typeof(Child));
            _parent.AddClosableInteractor<Child>(() => { });
            // The overloads taking a type and a callback each call Init once.
            Assert.Equal(new[] { "child.Init", "child.Init" }, Log);
        }

        [Fact]
        public void ClosableCallbackRunsAfterTheChildIsRemoved()
        {
            var child = _parent.AddClosableInteractor<Child>(() => Log.Add("callback"));
            Log.Clear();

            child.Dispose();
            _parent.Dispose();

            // Removing the child disposes it once more, before the callback; the parent then no longer holds it.
            Assert.Equal(new[] { "child.Dispose", "child.Dispose", "callback" }, Log);
        }

        [Fact]
        public void AClosableChildAddedByTypeIsGoneFromItsParentOnceClosed()
        {
            // Created as OtherChild but returned as Child; its name stays "child".
            var child = _parent.AddClosableInteractor<Child>(typeof(OtherChild));
            Log.Clear();

            child.Dispose();
            Log.Add("closed");
            _parent.Dispose();

            Assert.Equal(new[] { "child.Dispose", "child.Dispose", "closed" }, Log);
        }

        [Fact]
        public void AClosedChildIsRemovedInPlaceOfItsLiveTwin()
        {
            // Two live children of the same type, told apart only by name.
            _parent.AddClosableInteractor<Child>().Name = "first";
            var second = _parent.AddClosableInteractor<Child>();
            second.Name = "second";

            second.Dispose();
            Log.Add("closed");
            _parent.Dispose();

            // Closing the second child removes that child and not the first, which is disposed
            // only with the parent, twice.
            Assert.Equal(new[] { "second.Dispose", "second.Dispose", "closed", "first.Dispose", "first.Dispose" }, Log);
        }

        [Fact]
        public void DisposeEndsSubscriptionsThenChildrenNewestFirstThenRaisesTheEvent()
        {
            _parent.AddSubscription();
            _parent.AddInteractor<Child>().Name = "first";
            _parent.AddInteractor<Child>().Name = "second";
            _parent.DisposeEvent += () => Log.Add("DisposeEvent");

            _parent.Dispose();

            // Subscriptions end first, then the children go newest first, and the event is raised
            // last.
            Assert.Equal(new[] { "subscription", "second.Dispose", "first.Dispose", "DisposeEvent" }, Log);
        }

        [Fact]
        public void RemoveInteractorDisposesTheFirstChildOfExactlyThatType()
        {
            _parent.AddInteractor<OtherChild>().Name = "other";
            _parent.AddInteractor<Child>().Name = "first";
            _parent.AddInteractor<Child>().Name = "second";

            // The OtherChild is skipped, though it derives from Child; only the first exact Child
            // is disposed.
            _parent.RemoveChild();

            Assert.Equal(new[] { "first.Dispose" }, Log);
        }

        [Fact]
        public void TypeStorageRefusesADuplicateKey()
        {
            var storage = new InteractorTypeStorage();
            storage.Register("child", typeof(Child));

            // A second registration under the same key throws ArgumentException and leaves the
            // first type in place.
            Assert.Throws<ArgumentException>(() => storage.Register("child", typeof(OtherChild)));
            Assert.Equal(typeof(Child), storage.Get("child"));
        }
    }
}
