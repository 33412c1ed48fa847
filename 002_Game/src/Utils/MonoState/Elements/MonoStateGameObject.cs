/*
 * Pairs a GameObject with state info holding one active flag. Apply calls SetActive, and Take
 * reads activeSelf. Because of that, an object hidden only by an inactive parent is still captured
 * as active.
 */
using Game.Utils.MonoState.Core;
using UnityEngine;

namespace Game.Utils.MonoState.Elements {
    public class MonoStateGameObject : MonoStateElement<GameObject, MonoStateGameObjectInfo> { }
    
    [System.Serializable]
    public class MonoStateGameObjectInfo : MonoStateInfo<GameObject> {
        [SerializeField]
        private bool active;

        public bool Active {
            get => active;
            set => active = value;
        }
        
        public override void Apply(GameObject target) {
            target.SetActive(active);
        }

        public override void Take(GameObject target) {
            active = target.activeSelf;
        }
    }
}
