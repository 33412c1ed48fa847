/*
 * Byte-sized gesture for the tutorial hand: a click or a swap.
 */
namespace Game
{
  public enum TutorialHandBehaviourType : byte
  {
    Click,
    Swap
  }
}
