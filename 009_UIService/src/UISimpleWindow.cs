using System;
using UnityEngine;

namespace UIService
{
    /// <summary>
    /// A window shows by activating its object and hides by deactivating it. Subclasses add their
    /// listeners in Show and remove them in Hide.
    /// </summary>
    public class UISimpleWindow : MonoBehaviour
    {
        public virtual void Show()
        {
            gameObject.SetActive(true);
        }

        /// <summary>
        /// onHide and then OnHided run once the window is hidden.
        /// </summary>
        public virtual void Hide(Action onHide = null)
        {
            gameObject.SetActive(false);
            onHide?.Invoke();
            OnHided();
        }

        public virtual void OnHided()
        {
        }
    }
}
