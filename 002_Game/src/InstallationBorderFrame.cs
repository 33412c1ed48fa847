/*
 * Sizes the frame sprite to an installation's footprint, doubling cell size to units, and places
 * the name label offset by half the frame width along x, slightly above the frame.
 */
using TMPro;
using UnityEngine;

namespace Game {
    public class InstallationBorderFrame : MonoBehaviour {
        [SerializeField]
        private SpriteRenderer spriteRenderer;

        [SerializeField]
        private TMP_Text nameLabel;
        
        public void Show(Vector2 size, string name) {
            var scaledSize = 2f * size;
            spriteRenderer.size = scaledSize;
            nameLabel.text = name;
            nameLabel.transform.position = 
                transform.position 
                + new Vector3(scaledSize.x * 0.5f, 0.01f, 0);
        }
    }
}
