using UnityEngine;

namespace Game
{
    public class ScalingArrow : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer spriteRenderer;

        /// <summary>
        /// Changes only the height of the sprite's draw size and keeps its width.
        /// </summary>
        public void SetArrowLength(float length)
        {
            Vector2 tempVec = spriteRenderer.size;
            tempVec.y = length;
            spriteRenderer.size = tempVec;
        }
    }
}
