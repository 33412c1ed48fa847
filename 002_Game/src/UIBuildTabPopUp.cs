/*
 * Hover pop-up for a building cell. Show hides the resource section. Each property or resource
 * call then spawns a row into its container and records it. RecalculateSize turns the recorded
 * counts into the body height, and Hide destroys every row and resets the count. The Set calls
 * therefore belong after Show, because Show would switch the resource section back off.
 * RecalculateSize belongs after them, or the height misses rows.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UIService;
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    /// <summary>
    /// Hover pop-up of a building cell. The rows it spawns live until the pop-up hides, so each
    /// show starts empty.
    /// </summary>
    public class UIBuildTabPopUp : UISimpleWindow
    {
        [Header("Common")]
        [SerializeField] private RectTransform bodyRect;
        [SerializeField] private Image iconImage;
        [SerializeField] private TextMeshProUGUI titleLabel;
        [SerializeField] private TextMeshProUGUI descriptionLabel;
        [SerializeField] private TextMeshProUGUI costLabel;

        [Header("Rows")]
        [SerializeField] private Transform propertiesContainer;
        [SerializeField] private UIBuildTabCellView propertyCellPrefab;
        [SerializeField] private GameObject resourcesObject;
        [SerializeField] private Transform inResourcesContainer;
        [SerializeField] private Transform outResourcesContainer;
        [SerializeField] private UIBuildTabInOutResourceCellView resourceCellPrefab;

        [Header("Sizes")]
        [SerializeField] private float baseHeight;
        [SerializeField] private float propertyHeight;
        [SerializeField] private float resourcesHeight;
        [SerializeField] private Vector3 cellOffset;

        /// <summary>
        /// Holds every spawned row, whether property or resource, so that Hide can destroy them
        /// all.
        /// </summary>
        private readonly List<GameObject> _rows = new List<GameObject>();
        /// <summary>
        /// Counts only property rows; resource rows of any number add a single resourcesHeight.
        /// </summary>
        private int _propertiesCount;

        public override void Show()
        {
            base.Show();
            // The section stays off unless SetInPortResource or SetOutPortResource turns it on, so
            // a building without port resources shows none.
            resourcesObject.SetActive(false);
        }

        public override void Hide(Action onHide = null)
        {
            foreach (var row in _rows)
            {
                Destroy(row);
            }

            _rows.Clear();
            // Reset here so that the next show's height starts again from baseHeight.
            _propertiesCount = 0;
            base.Hide(onHide);
        }

        public void SetSprite(Sprite sprite) => iconImage.sprite = sprite;

        public void SetTitle(string text) => titleLabel.text = text;

        public void SetDescription(string text) => descriptionLabel.text = text;

        // Example: 5 shows "x5", as on the building cell.
        public void SetCost(int cost) => costLabel.text = $"x{cost}";

        public void SetProperty(string caption, Sprite icon, string value)
        {
            var row = SpawnRow(propertyCellPrefab, propertiesContainer);
            row.SetData(icon, caption, value);
            _propertiesCount++;
        }

        public void SetInPortResource(Sprite icon)
        {
            // Turning the section on is repeated on every call, so calling it twice does no harm.
            resourcesObject.SetActive(true);
            SpawnRow(resourceCellPrefab, inResourcesContainer).SetIcon(icon);
        }

        public void SetOutPortResource(Sprite icon)
        {
            resourcesObject.SetActive(true);
            SpawnRow(resourceCellPrefab, outResourcesContainer).SetIcon(icon);
        }

        /// <summary>
        /// Body height = baseHeight + propertyHeight per property row + resourcesHeight when port
        /// resources are shown, e.g. 200 + 2 * 40 + 60 = 340.
        /// </summary>
        public void RecalculateSize()
        {
            var height = baseHeight + _propertiesCount * propertyHeight;
            // activeSelf reads the section's own flag, which the resource setters set, whether or
            // not its parent is active.
            if (resourcesObject.activeSelf)
            {
                height += resourcesHeight;
            }

            // sizeDelta is a struct copy, so the changed height takes effect only when it is
            // assigned back.
            var size = bodyRect.sizeDelta;
            size.y = height;
            bodyRect.sizeDelta = size;
        }

        /// <summary>
        /// Places the body at the hovered cell, moved by cellOffset.
        /// </summary>
        public void UpdatePosition(Transform hoveredCell)
        {
            bodyRect.position = hoveredCell.position + cellOffset;
        }

        private T SpawnRow<T>(T prefab, Transform container) where T : MonoBehaviour
        {
            var row = Instantiate(prefab, container);
            _rows.Add(row.gameObject);
            return row;
        }
    }
}
