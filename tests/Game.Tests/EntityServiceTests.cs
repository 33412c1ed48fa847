/*
 * Checks the entity storage and the entity stats. Entities are found by guid and by the type they
 * were registered under, which is the runtime type by default or an explicit type otherwise. A
 * second entity with the same guid replaces the first. Stats are named values: every Get of the
 * same name reaches the same change event, the event fires only on a real change, and a stat can
 * be read and changed through another numeric type.
 */
using System.Collections.Generic;
using System.Linq;
using EntityService;
using Xunit;

namespace Game.Tests
{
    public class EntityServiceTests
    {
        /// <summary>
        /// Registering a TestEntity under this interface shows that lookups go by the registration
        /// type, not by the runtime type.
        /// </summary>
        private interface ISelection : IEntity
        {
        }

        private class TestEntity : ISelection
        {
            public TestEntity(string guid)
            {
                Guid = guid;
            }

            public string Guid { get; }
        }

        [Fact]
        public void RegisteredEntityIsFoundByRuntimeTypeAndGuid()
        {
            var storage = new EntityStorage();
            // The variable is declared as IEntity, so finding it by TestEntity shows that
            // registration goes by the runtime type, not the static type.
            IEntity entity = new TestEntity("a");

            storage.RegisterEntity(entity);

            Assert.Same(entity, storage.GetSingleByType<TestEntity>());
            Assert.Same(entity, storage.GetByGuid("a"));
            Assert.True(storage.HasByGuid("a"));
        }

        [Fact]
        public void EntityRegisteredWithTypeIsFoundOnlyUnderThatType()
        {
            var storage = new EntityStorage();
            var entity = new TestEntity("a");

            storage.RegisterEntityWithType(entity, typeof(ISelection));

            Assert.Same(entity, storage.GetSingleByType<ISelection>());
            // An entity registered only under the interface is not also listed under its concrete
            // class.
            Assert.False(storage.HasByType<TestEntity>());
        }

        [Fact]
        public void GetByTypeReturnsEveryEntityOfTheType()
        {
            var storage = new EntityStorage();
            var first = new TestEntity("a");
            var second = new TestEntity("b");

            storage.RegisterEntity(first);
            storage.RegisterEntity(second);

            Assert.Equal(new[] { first, second }, storage.GetByType<TestEntity>().OrderBy(e => e.Guid));
        }

        [Fact]
        public void EntityWithSameGuidReplacesTheEarlierOne()
        {
            var storage = new EntityStorage();
            var second = new TestEntity("a");

            storage.RegisterEntity(new TestEntity("a"));
            storage.RegisterEntity(second);

            // Only the second entity remains listed under its type, so a guid appears at most
            // once.
            Assert.Same(second, storage.GetByType<TestEntity>().Single());
        }

        [Fact]
        public void UnRegisterEntityRemovesAnEntityRegisteredWithType()
        {
            var storage = new EntityStorage();
            var entity = new TestEntity("a");
            storage.RegisterEntityWithType(entity, typeof(ISelection));

            // The plain UnRegisterEntity also clears the type entry made by
            // RegisterEntityWithType, and the guid lookup then returns null.
            storage.UnRegisterEntity(entity);

            Assert.False(storage.HasByType<ISelection>());
            Assert.Null(storage.GetByGuid("a"));
        }

        [Fact]
        public void UnRegisterEntityWithTypeRemovesIt()
        {
            var storage = new EntityStorage();
            var entity = new TestEntity("a");
            storage.RegisterEntityWithType(entity, typeof(ISelection));

            storage.UnRegisterEntityWithType(entity, typeof(ISelection));

            Assert.False(storage.HasByType<ISelection>());
            Assert.False(storage.HasByGuid("a"));
        }

        [Fact]
        public void SettingTheSameValueRaisesNothing()
        {
            var stats = new EntityStats();
            stats.Set("game_time_hour", 7);
            var raised = 0;
            // The handler attaches after the first Set, so only the second Set, with the same
            // value 7, could raise it.
            stats.Get("game_time_hour", 0).OnValueChange += _ => raised++;

            stats.Set("game_time_hour", 7);

            Assert.Equal(0, raised);
        }

        [Fact]
        public void HandlerRemovedThroughAnotherGetNoLongerRuns()
        {
            var stats = new EntityStats();
            var raised = 0;
            void OnHour(StatChangeData<int> data) => raised++;
            stats.Get("game_time_hour", 0).OnValueChange += OnHour;

            // The handler is added through one Get and removed through another, and the later Set
            // raises nothing, so both Gets reach the same event.
            stats.Get("game_time_hour", 0).OnValueChange -= OnHour;
            stats.Set("game_time_hour", 7);

            Assert.Equal(0, raised);
        }

        [Fact]
        public void TypedKeyNamesTheSameStatAsTheStringKey()
        {
            var stats = new EntityStats();
            var key = new StatKey<bool>("unit_is_working");

            stats.Set(key, true);

            Assert.True(stats.Get<bool>("unit_is_working").Value);
        }

        [Fact]
        public void StatInteractorCallsBackOnChangeUntilDisposed()
        {
            var stats = new EntityStats();
            var stat = stats.Get<int>("gameplay_build_mode_category_index");
            var received = new List<int>();
            var interactor = new StatInteractor();
            // Init hooks the callback to the stat and Dispose unhooks it, so the later Set to 3 is
            // not received.
            interactor.Init(stat, (s, data) => received.Add(data.NewValue));

            stat.Set(2);
            interactor.Dispose();
            stat.Set(3);

            Assert.Equal(new[] { 2 }, received);
        }

        [Fact]
        public void StatInteractorWithInvokeOnInitCallsBackAtOnce()
        {
            var stats = new EntityStats();
            var honey = stats.Get<float>("resource_honey", 12f);
            var shown = new List<float>();

            // Passing true makes Init call back once with the current value, 12, before any change
            // happens.
            new StatInteractor().Init(honey, (stat, _) => shown.Add(stat.Value), true);

            Assert.Equal(new[] { 12f }, shown);
        }

        [Fact]
        public void HoneyStoredAsFloatIsReadAndAddedToAsInt()
        {
            // As SessionDataContainer, ApplyRewardCommand, UIGameHudInteractor and
            // Dev_ResourcesWindowInteractor use the key.
            var currency = new EntityStats();
            currency.Set<float>("resource_honey", 100);
            var hudValues = new List<float>();
            currency.Get<float>("resource_honey", 0f).OnValueChange += data => hudValues.Add(data.NewValue);
            var devValues = new List<int>();
            currency.Get("resource_honey", 0).OnValueChange += data => devValues.Add(data.NewValue);

            // The value 100, stored as a float and read as an int plus 10, gives 110. Read as a
            // float plus -30, it then gives 80. Both listeners see both changes, each in its own
            // type.
            currency.Get("resource_honey", 0).Add(10);
            currency.Get<float>("resource_honey", 0).Add(-30);

            Assert.Equal(new[] { 110f, 80f }, hudValues);
            Assert.Equal(new[] { 110, 80 }, devValues);
        }
    }
}
