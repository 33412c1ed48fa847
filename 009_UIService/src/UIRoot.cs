using UnityEngine;
using UnityEngine.UI;

namespace UIService
{
    /// <summary>
    /// The root of the UI: the canvas that holds the windows, with its graphic raycaster, and the
    /// music source.
    /// </summary>
    public class UIRoot : MonoBehaviour
    {
        [SerializeField] private GraphicRaycaster graphicRaycaster;
        [SerializeField] private AudioSource audioSource;

        public AudioSource AudioSource => audioSource;

        /// <summary>
        /// The canvas is the one the raycaster sits on.
        /// </summary>
        public Canvas Canvas => graphicRaycaster.GetComponent<Canvas>();

        /// <summary>
        /// With the raycaster off, no window under the canvas takes pointer clicks.
        /// </summary>
        public void ActivateGraphicRaycaster(bool active)
        {
            graphicRaycaster.enabled = active;
        }
    }
}
