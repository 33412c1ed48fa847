/*
 * Wraps the schedule window's widgets: its close button, wired only between Show and Hide, raises
 * CloseClick; the units and structures containers are exposed so pooled rows and selector entries
 * parent themselves there; and ActivateStructureSelector shows or hides the selector panel.
 */
using System;
using UIService;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Game.WorkShift
{
    /// <summary>
    /// The schedule window: one row per worker, and a structure selector that opens from a row's
    /// add button.
    /// </summary>
    public class UIWorkShiftWindow : UISimpleWindow
    {
        /// <summary>
        /// Fires only while the window is shown.
        /// </summary>
        public readonly ReactiveCommand CloseClick = new ReactiveCommand();

        [SerializeField] private Button closeButton;
        [SerializeField] private RectTransform unitsContainer;
        [SerializeField] private RectTransform structureSelector;
        [SerializeField] private RectTransform structuresContainer;

        public RectTransform UnitsContainer => unitsContainer;
        public RectTransform StructuresContainer => structuresContainer;

        public override void Show()
        {
            base.Show();
            closeButton.onClick.AddListener(OnCloseButtonClick);
        }

        public override void Hide(Action onHide = null)
        {
            base.Hide(onHide);
            // Removing the listener keeps a later Show from adding a second one.
            closeButton.onClick.RemoveListener(OnCloseButtonClick);
        }

        public void ActivateStructureSelector(bool value)
        {
            // Only the panel's GameObject is toggled; its entries are not touched here.
            structureSelector.gameObject.SetActive(value);
        }

        private void OnCloseButtonClick()
        {
            CloseClick.Execute();
        }
    }
}
