/*
 * Loads the robot prefab by its asset key and binds a Zenject factory that supplies robot views
 * from a memory pool. The pooled objects get their spawn and despawn hooks from UnitView.
 */
using Zenject;
using Services;
using Object = UnityEngine.Object;

namespace Game.Units
{
    public class RobotView : UnitView, IPoolable<IMemoryPool>
    {
        public static async void InitPool(
            DiContainer container,
            IAssetProvider assetProvider)
        {
            var groupId = "RobotView";
            var go = await assetProvider.Load<UnityEngine.GameObject>(groupId);
            var instance = go.GetComponent<RobotView>();
            // The pool is pre-filled with 8 instances cloned from the prefab's RobotView
            // component, and they are grouped under a transform named RobotView.
            container.BindFactory<RobotView, Factory>()
                .FromPoolableMemoryPool<RobotView, Pool>(poolBinder => poolBinder
                    .WithInitialSize(8)
                    .FromComponentInNewPrefab(instance)
                    .UnderTransformGroup("RobotView"));
        }

        public class Factory : PlaceholderFactory<RobotView>
        {
        }

        public class Pool : MonoPoolableMemoryPool<IMemoryPool, RobotView>
        {
        }
    }
}
