/*
 * Window that shows a structure id in its info panel and, on close, clears the text and hides the
 * panel.
 */
using TMPro;
using UIService;
using UnityEngine;

namespace Game
{
    public class UIStructInfoWindow : UISimpleWindow
    {
        [SerializeField]
        private GameObject  infoPanel;
        [SerializeField]
        private TMP_Text    structName;

        public void ShowStructureInfo(string id)
        {
            infoPanel.SetActive(true);
            structName.text = id;
        }

        public void CloseStructureInfo()
        {
            structName.text = string.Empty;
            infoPanel.SetActive(false);
        }
    }
}
