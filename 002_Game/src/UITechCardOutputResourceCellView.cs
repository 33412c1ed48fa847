/*
 * Output resource cell on the tech card. Besides the icon, count and resource id, it shows the
 * current and target production rates. Once SetProductionModule has been called, LateUpdate
 * recomputes both rates every frame as the module's situation coefficients times the item count.
 * Before that call, the rate labels are left as they are.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    public class UITechCardOutputResourceCellView : MonoBehaviour
    {
        [SerializeField]
        private Image resourceIcon;

        [SerializeField]
        private TextMeshProUGUI countLabel;

        [SerializeField]
        private TextMeshProUGUI currentValue;

        [SerializeField]
        private TextMeshProUGUI targetValue;

        [SerializeField]
        private UIResourceItemCellView itemCellView;

        private ProductionModule _productionModule;
        private int _itemCount;

        public void SetResourceId(string resourceId) => itemCellView.SetResourceId(resourceId);

        public void SetIconSprite(Sprite iconSprite) => resourceIcon.sprite = iconSprite;

        public void SetCountText(string text) => countLabel.text = text;

        public void SetProductionModule(ProductionModule productionModule, int itemCount)
        {
            _productionModule = productionModule;
            // The item count is the recipe output volume, used as the multiplier for both
            // coefficients.
            _itemCount = itemCount;
        }

        void LateUpdate()
        {
            if (_productionModule == null) return;

            var currentValueCoef = _productionModule.SituationParameters.ResultingReactionCoef;
            // Example: a coefficient of 0.25 with 4 items shows "1.0 / с". One decimal place is
            // kept.
            currentValue.text = $"{currentValueCoef * _itemCount:0.0} / с";
            var targetValueCoef = _productionModule.SituationParameters.TargetReactionCoef;
            targetValue.text = $"{targetValueCoef * _itemCount:0.0} / с";
        }
    }
}
