/*
 * Sets only the height of an arrow's SpriteRenderer size, which stretches the sprite in Sliced or
 * Tiled draw mode.
 */
using UnityEngine;

namespace Game
{
    public class ScalingArrow : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer spriteRenderer;

        public void SetArrowLength(float length)
        {
            Vector2 size = spriteRenderer.size;
            size.y = length;
            spriteRenderer.size = size;
        }
    }
}
