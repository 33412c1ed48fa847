using InteractorService;
using UIService;

namespace Game.Tutorial
{
    /// <summary>
    /// Shows the quiz and disposes itself once the right answer is picked; a wrong answer's button
    /// is switched off and the quiz stays open.
    /// </summary>
    public class UIQuizInteractor : Interactor
    {
        private readonly IUIService _uiService;
        private readonly QuizModel _quizModel;

        public UIQuizInteractor(IUIService uiService, QuizModel quizModel)
        {
            _uiService = uiService;
            _quizModel = quizModel;
        }

        public override void Init()
        {
            base.Init();

            var window = _uiService.Show<UIQuizWindow>();
            window.SetQuestion(_quizModel.Question);

            // Answers are listed in the order A to D, so the index is the answer type.
            for (var i = 0; i < _quizModel.Answers.Length; i++)
            {
                var answer = (QuizAnswerType)i;
                var buttonId = answer.ToString();
                window.ButtonsProvider.SetText(buttonId, _quizModel.Answers[i]);
                window.ButtonsProvider.Activate(buttonId, true);
                window.ButtonsProvider.Subscribe(buttonId, () =>
                {
                    if (answer == _quizModel.CorrectAnswer)
                        Dispose();
                    else
                        window.ButtonsProvider.Activate(buttonId, false);
                });
            }
        }

        /// <summary>
        /// Hiding the window also drops the button subscriptions (ButtonsProvider clears them on
        /// disable).
        /// </summary>
        public override void Dispose()
        {
            _uiService.Hide<UIQuizWindow>();
            base.Dispose();
        }
    }
}
