/*
 * Checks that a flag type stays set while any token added for it remains, and that its reactive
 * property follows that state.
 */
using System.Collections.Generic;
using Services;
using UniRx;
using Xunit;

namespace Game.Tests
{
    public class FlagsManagerTests
    {
        private class PauseFlag : IFlagEntity
        {
        }

        private class OtherFlag : IFlagEntity
        {
        }

        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts with an empty manager.
        /// </summary>
        private readonly FlagsManager _flags = new FlagsManager();

        [Fact]
        public void FlagStaysUntilItsLastTokenIsRemoved()
        {
            // Each AddFlag returns its own token, and removing one of the two leaves the flag set.
            var first = _flags.AddFlag<PauseFlag>();
            var second = _flags.AddFlag<PauseFlag>();

            _flags.RemoveFlag<PauseFlag>(first);
            Assert.True(_flags.HasFlag<PauseFlag>());
            Assert.False(_flags.HasFlag<OtherFlag>());

            _flags.RemoveFlag<PauseFlag>(second);
            Assert.False(_flags.HasFlag<PauseFlag>());
        }

        [Fact]
        public void DisposedTemporalFlagRemovesOnlyItsOwnToken()
        {
            var values = new List<bool>();
            _flags.GetOrCreateFlagReactiveProperty<PauseFlag>().Subscribe(values.Add);
            var temporal = _flags.AddTemporalFlag<PauseFlag>();
            var held = _flags.AddFlag<PauseFlag>();

            temporal.Dispose();
            Assert.True(_flags.HasFlag<PauseFlag>());

            _flags.RemoveFlag<PauseFlag>(held);
            Assert.False(_flags.HasFlag<PauseFlag>());
            // The subscription records false at once, true when the temporal flag is added, and
            // false only at the last removal. Adding the held token and disposing the temporal one
            // record nothing.
            Assert.Equal(new[] { false, true, false }, values);
        }

        [Fact]
        public void RemoveAllFlagsOfTypeReleasesEveryHolder()
        {
            _flags.AddFlag<PauseFlag>();
            _flags.AddFlag<PauseFlag>();
            // The property is fetched while the flag is held, and RemoveAllFlagsOfType must still
            // bring it back to false.
            var property = _flags.GetOrCreateFlagReactiveProperty<PauseFlag>();

            _flags.RemoveAllFlagsOfType<PauseFlag>();

            Assert.False(_flags.HasFlag<PauseFlag>());
            Assert.False(property.Value);
        }
    }
}
