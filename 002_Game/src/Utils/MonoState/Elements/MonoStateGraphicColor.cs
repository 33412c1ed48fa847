/*
 * Pairs a UI Graphic with a stored color. Apply goes through TrySetPreparedColor, which skips null
 * targets and routes Image targets through SetPreparedColor. Take reads the graphic's color
 * directly.
 */
using Game.Utils.Extensions;
using Game.Utils.MonoState.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Utils.MonoState.Elements {
    public class MonoStateGraphicColor : MonoStateElement<Graphic, MonoStateGraphicColorInfo> { }
    
    [System.Serializable]
    public class MonoStateGraphicColorInfo : MonoStateInfo<Graphic> {
        [SerializeField]
        private Color color;

        public Color Color {
            get => color;
            set => color = value;
        }
        
        public override void Apply(Graphic target) {
            target.TrySetPreparedColor(color);
        }

        public override void Take(Graphic target) {
            color = target.color;
        }
    }
}
