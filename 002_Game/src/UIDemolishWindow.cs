using Game.UI;
using UIService;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// The demolish button and the hint shown while demolish mode is on.
    /// </summary>
    public class UIDemolishWindow : UISimpleWindow
    {
        [SerializeField] private ButtonsProvider buttonsProvider;

        [SerializeField] private GameObject helpObject;

        public IButtonsProvider ButtonsProvider => buttonsProvider;

        public void ActivateHelp(bool value) => helpObject.SetActive(value);
    }
}
