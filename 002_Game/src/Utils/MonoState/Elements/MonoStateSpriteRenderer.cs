/*
 * Pairs a SpriteRenderer with its enabled flag, an optional replacement sprite and a tint color.
 */
using Game.Utils.MonoState.Core;
using UnityEngine;

namespace Game.Utils.MonoState.Elements {
    public class MonoStateSpriteRenderer : MonoStateElement<SpriteRenderer, MonoStateSpriteRendererInfo> { }
    
    [System.Serializable]
    public class MonoStateSpriteRendererInfo : MonoStateInfo<SpriteRenderer> {
        /// <summary>
        /// The defaults are enabled, with sprite replacement and a white tint, so a newly added
        /// state entry starts out visible and untinted.
        /// </summary>
        [SerializeField]
        private bool active = true;
        
        [SerializeField] 
        private bool useSpriteReplacement = true;
        
        [SerializeField]
        private Sprite sprite;
        
        [SerializeField]
        private Color color = Color.white;

        public bool Active {
            get => active;
            set => active = value;
        }

        public override void Apply(SpriteRenderer target) {
            target.enabled = active;
            // When useSpriteReplacement is off, the renderer keeps its current sprite, and only
            // the enabled flag and the color change.
            if (useSpriteReplacement)
                target.sprite = sprite;
            target.color = color;
        }

        public override void Take(SpriteRenderer target) {
            active = target.enabled;
            color = target.color;
            // Take always captures the sprite but does not touch useSpriteReplacement, so a
            // captured sprite is applied only if the flag is set.
            sprite = target.sprite;
        }
    }
}
