/*
 * Quiz answer choices A to D, stored as the ints 0 to 3.
 */
namespace Game
{
  public enum QuizAnswerType : int
  {
    A = 0,
    B = 1,
    C = 2,
    D = 3
  }
}
