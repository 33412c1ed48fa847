/*
 * Loads the bear prefab by its asset key and binds a Zenject factory that draws bear views from a
 * memory pool. Spawn and despawn hooks come from UnitView, which this class extends.
 */
using Zenject;
using Services;
using Object = UnityEngine.Object;

namespace Game.Units
{
    public class BearView : UnitView, IPoolable<IMemoryPool>
    {
        public static async void InitPool(
           DiContainer container,
           IAssetProvider assetProvider)
        {
            var groupId = "BearView";
            var go = await assetProvider.Load<UnityEngine.GameObject>(groupId);
            var instance = go.GetComponent<BearView>();
            // The pool starts with 8 instances. Each is cloned from the loaded prefab's BearView
            // component and parented under a group named BearView.
            container.BindFactory<BearView, Factory>()
                .FromPoolableMemoryPool<BearView, Pool>(poolBinder => poolBinder
                    .WithInitialSize(8)
                    .FromComponentInNewPrefab(instance)
                    .UnderTransformGroup("BearView"));
        }

        public class Factory : PlaceholderFactory<BearView>
        {
        }

        public class Pool : MonoPoolableMemoryPool<IMemoryPool, BearView>
        {
        }
    }
}
