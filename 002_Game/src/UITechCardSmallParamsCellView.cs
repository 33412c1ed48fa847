/*
 * Small tech card row with a caption and min and max texts. The three setters only assign label
 * text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    public class UITechCardSmallParamsCellView : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI captionLabel;

        [SerializeField]
        private TextMeshProUGUI minValueLabel;

        [SerializeField]
        private TextMeshProUGUI maxValueLabel;

        public void SetCaptionValue(string text) => captionLabel.text = text;

        public void SetMinValue(string text) => minValueLabel.text = text;

        public void SetMaxValue(string text) => maxValueLabel.text = text;
    }
}
