/*
 * Slider cell for one adjustable process parameter. One slider shows the current value and the
 * other the set value, each with a label, plus min and max texts. Value changes on the set slider
 * are forwarded as OnSettedSliderChangeCommand. The listener is attached on the first
 * SetSettedValue call and guarded by _isInit.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace Game
{
    public class UITechCardSettingParamCellView : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI headerLabel;

        [SerializeField]
        private Slider currentValueSlider;

        [SerializeField]
        private Slider settedValueSlider;

        [SerializeField]
        private TextMeshProUGUI currentValueLabel;

        [SerializeField]
        private TextMeshProUGUI settedValueLabel;

        [SerializeField]
        private TextMeshProUGUI minValueLabel;

        [SerializeField]
        private TextMeshProUGUI maxValueLabel;
        
        public readonly ReactiveCommand<float> OnSettedSliderChangeCommand = new ReactiveCommand<float>();
        
        /// <summary>
        /// Not serialized. Once it is true, it stays true for the life of the instance, so later
        /// SetSettedValue calls do nothing.
        /// </summary>
        [NonSerialized]
        private bool _isInit;

        public void SetHeader(string text)
        {
            headerLabel.text = text;
        }

        public void SetCurrentValue(float normalizedValue, string displayValue)
        {
            currentValueSlider.value = normalizedValue;
            // The display text gets a second line marking it as the current value.
            currentValueLabel.text = displayValue + "\n(текущее)";
        }

        public void SetSettedValue(float normalizedValue, string displayValue)
        {
            // Only the first call sets the slider and label. Use SetSettedText to update the label
            // afterwards.
            if (_isInit) return;

            // The slider value is set before the listener is added, so this initial value is not
            // forwarded to the command.
            settedValueSlider.value = normalizedValue;
            settedValueLabel.text = displayValue + "\n(установленное)";
            settedValueSlider.onValueChanged.AddListener(value =>
            {
                OnSettedSliderChangeCommand.Execute(value);
            });
            _isInit = true;
        }

        public void SetSettedText(string displayValue)
        {
            settedValueLabel.text = displayValue + "\n(установленное)";
        }

        public void SetMinValue(string value)
        {
            minValueLabel.text = value;
        }

        public void SetMaxValue(string value)
        {
            maxValueLabel.text = value;
        }

        public Slider GetSettedValueSlider() => settedValueSlider;
    }
}
