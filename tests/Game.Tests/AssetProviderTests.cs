/*
 * Tests AssetProvider against the stubbed engine: each test gets a new provider on its own
 * GameObject, made after EngineLoop.Reset, and waits on its UniTasks with Frames.Await. The tests
 * cover the step reports of a registered sprite group during Init, caching of loads by address and
 * by AssetReference, retrying a failed load, and dropping the cache through Release and Cleanup. A
 * task's Status read right after Load tells a cache hit (Succeeded) from a new load (Pending).
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Services;
using UniRx;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

namespace Game.Tests
{
    public class AssetProviderTests
    {
        private readonly AssetProvider _provider;

        public AssetProviderTests()
        {
            EngineLoop.Reset();
            _provider = new GameObject("AssetProvider").AddComponent<AssetProvider>();
        }

        [Fact]
        public void InitLoadsRegisteredSpriteGroupReportingEachStep()
        {
            var group = new AssetGroupSpriteData("AutoLoad");
            var steps = new List<(Sprite asset, int, int)>();
            group.LoadProgressStep.Subscribe(steps.Add);
            _provider.RegisterAssetGroupData(group);

            Frames.Await(_provider.Init());

            Assert.True(_provider.IsInitialized);
            Assert.Equal(UniTaskStatus.Succeeded, _provider.IsComplete.Task.Status);
            // Each step carries its 1-based index and the total: for three sprites the reports
            // read (1, 3), (2, 3), (3, 3).
            Assert.True(steps.Count > 1);
            Assert.Equal(Enumerable.Range(1, steps.Count), steps.Select(step => step.Item2));
            Assert.All(steps, step => Assert.Equal(steps.Count, step.Item3));
            Assert.Contains(steps, step => step.asset.name == "energy_ico");
        }

        [Fact]
        public void LoadCachesByAddressAndReference()
        {
            var byAddress = Frames.Await(_provider.Load<GameObject>("floor_tile"));
            var byReference = Frames.Await(_provider.Load<GameObject>(new AssetReference("scaling_arrow")));

            Assert.Equal("floor_tile", byAddress.name);
            Assert.Equal("scaling_arrow", byReference.name);
            // A cached key answers at once, without a new handle that would finish on a later frame.
            var again = _provider.Load<GameObject>("floor_tile");
            Assert.Equal(UniTaskStatus.Succeeded, again.Status);
            Assert.Same(byAddress, again.GetAwaiter().GetResult());
            // The cached key asked for as a Sprite gives null rather than starting a new load of
            // that type.
            Assert.Null(_provider.Load<Sprite>("floor_tile").GetAwaiter().GetResult());
        }

        [Fact]
        public void AFailedLoadIsNotCachedSoTheNextLoadTriesAgain()
        {
            Assert.ThrowsAny<System.Exception>(() => Frames.Await(_provider.Load<GameObject>("missing_asset")));

            var again = _provider.Load<GameObject>("missing_asset");
            // Pending shows the failure was not kept: a new load began instead of a cached fault.
            Assert.Equal(UniTaskStatus.Pending, again.Status);
            Assert.ThrowsAny<System.Exception>(() => Frames.Await(again));
        }

        [Fact]
        public void ReleaseAndCleanupDropWhatWasLoaded()
        {
            Frames.Await(_provider.Load<GameObject>("floor_tile"));
            Frames.Await(_provider.Load<GameObject>("scaling_arrow"));

            _provider.Release("floor_tile");
            Assert.Equal(UniTaskStatus.Pending, _provider.Load<GameObject>("floor_tile").Status);
            // Release drops only the given key; scaling_arrow still answers from the cache.
            Assert.Equal(UniTaskStatus.Succeeded, _provider.Load<GameObject>("scaling_arrow").Status);

            _provider.Cleanup();
            Assert.Equal(UniTaskStatus.Pending, _provider.Load<GameObject>("scaling_arrow").Status);
        }
    }
}
