/*
 * Quest lifecycle states, starting at NotStarted with the value zero.
 */
namespace Game.QuestModule
{
  public enum QuestStatus
  {
    NotStarted = 0,
    InProgress,
    Claim,
    Complete,
    Failed,
  }
}
