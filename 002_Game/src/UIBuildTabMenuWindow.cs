/*
 * A window that exposes the Inspector-assigned transform holding the category buttons.
 */
using UIService;
using UnityEngine;

namespace Game
{
    public class UIBuildTabMenuWindow : UISimpleWindow
    {
        [SerializeField] private Transform categoryContainer;
        public Transform CategoryContainer => categoryContainer;
    }
}
