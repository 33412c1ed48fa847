using Game.UI;
using TMPro;
using UIService;
using UnityEngine;

namespace Game.Tutorial
{
    /// <summary>
    /// The tutorial quiz: a question and one button per answer, keyed by the answer's letter
    /// (QuizAnswerType name).
    /// </summary>
    public class UIQuizWindow : UISimpleWindow
    {
        [SerializeField] private TextMeshProUGUI questionLabel;
        [SerializeField] private ButtonsProvider buttonsProvider;

        public IButtonsProvider ButtonsProvider => buttonsProvider;

        public void SetQuestion(string text) => questionLabel.text = text;
    }
}
