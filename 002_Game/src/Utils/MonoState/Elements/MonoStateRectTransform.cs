/*
 * Captures and restores most of a RectTransform's layout: local position, anchors, anchored
 * position, size delta, pivot, rotation and scale. Rotation can be stored as a quaternion or as
 * Euler angles, and a flag picks which one Apply uses.
 */
using Game.Utils.MonoState.Core;
using UnityEngine;

namespace Game.Utils.MonoState.Elements {
    public class MonoStateRectTransform : MonoStateElement<RectTransform, MonoStateRectTransformInfo> { }
    
    [System.Serializable]
    public class MonoStateRectTransformInfo : MonoStateInfo<RectTransform> {
        [SerializeField]
        private Vector3 localPosition;
        
        [SerializeField]
        private Vector2 anchorMin;

        [SerializeField]
        private Vector2 anchorMax;

        [SerializeField]
        private Vector2 anchoredPosition;

        [SerializeField]
        private Vector2 sizeDelta;

        [SerializeField]
        private Vector2 pivot;

        [SerializeField]
        private Quaternion localRotation;
        
        /// <summary>
        /// Euler-angle form of the rotation, in degrees. Apply reads it only when useVectorRotation
        /// is set.
        /// </summary>
        [SerializeField] 
        private Vector3 localVector3Rotation;

        [SerializeField]
        private Vector3 localScale;

        /// <summary>
        /// Selects the Euler field over the quaternion field in Apply. Take does not change this
        /// flag.
        /// </summary>
        [SerializeField] 
        private bool useVectorRotation;

        public Vector3 LocalPosition {
            get => localPosition;
            set => localPosition = value;
        }
        
        public Vector2 AnchorMin {
            get => anchorMin;
            set => anchorMin = value;
        }
        
        public Vector2 AnchorMax {
            get => anchorMax;
            set => anchorMax = value;
        }
        
        public Vector2 AnchoredPosition {
            get => anchoredPosition;
            set => anchoredPosition = value;
        }
        
        public Vector2 SizeDelta {
            get => sizeDelta;
            set => sizeDelta = value;
        }
        
        public Vector2 Pivot {
            get => pivot;
            set => pivot = value;
        }
        
        public Quaternion LocalRotation {
            get => localRotation;
            set => localRotation = value;
        }

        public Vector3 LocalScale {
            get => localScale;
            set => localScale = value;
        }
        
        public override void Apply(RectTransform target) {
            // The order matters. Anchors are set before anchoredPosition and sizeDelta because
            // both are measured relative to the anchors. anchoredPosition is written after
            // localPosition, so it replaces the x and y set there, while localPosition's z is
            // kept.
            target.localPosition = localPosition;
            target.anchorMin = anchorMin;
            target.anchorMax = anchorMax;
            target.anchoredPosition = anchoredPosition;
            target.sizeDelta = sizeDelta;
            target.pivot = pivot;
            target.localRotation = useVectorRotation ? Quaternion.Euler(localVector3Rotation) : localRotation;
            target.localScale = localScale;
        }

        public override void Take(RectTransform target) {
            localPosition = target.localPosition;
            anchorMin = target.anchorMin;
            anchorMax = target.anchorMax;
            anchoredPosition = target.anchoredPosition;
            sizeDelta = target.sizeDelta;
            pivot = target.pivot;
            localRotation = target.localRotation;
            // Take fills both rotation fields from the same quaternion, so the captured rotation
            // is reproduced whichever mode is selected. eulerAngles comes back in the 0 to 360
            // range, so -90 is stored as 270.
            localVector3Rotation = localRotation.eulerAngles;
            localScale = target.localScale;
        }
    }
}
