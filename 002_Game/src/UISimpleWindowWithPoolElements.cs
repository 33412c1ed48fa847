/*
 * Window that parents pooled item views under its serialized container.
 */
using UIService;
using UnityEngine;

namespace Game
{
    public class UISimpleWindowWithPoolElements : UISimpleWindow
    {
        [SerializeField] 
        private Transform container;
        
        public virtual void SetPoolItem(UIPoolItemView cellView)
        {
            // Passing false keeps the item's local, not world, transform values.
            cellView.transform.SetParent(container, false);
        }
    }
}
