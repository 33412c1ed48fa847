using System.Collections;
using Core;
using ModelService;

namespace Game
{
    /// <summary>
    /// The tutorial's quiz, a table of one row: a question, its answers in order A to D, and
    /// which of them is right.
    /// </summary>
    public readonly struct QuizModel : IItemModel
    {
        public readonly string Question;
        public readonly string[] Answers;
        public readonly QuizAnswerType CorrectAnswer;

        private readonly string _id;
        public string Id => _id;

        public QuizModel(IDictionary ht)
        {
            CorrectAnswer = default;
            ParseUtil.TryGetValue(ht, "Id", out _id);
            ParseUtil.TryGetValue(ht, "Question", out Question);
            ParseUtil.TryGetArray(ht, "AnswersList", out Answers);
            ParseUtil.TryGetEnumValue(ht, "CorrectAnswer", ref CorrectAnswer);
        }
    }
}
