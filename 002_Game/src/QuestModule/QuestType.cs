/*
 * Quest categories with fixed values: production 0, ecology 1 and improvement 2.
 */
namespace Game.QuestModule
{
  public enum QuestType
  {
    Production = 0,
    Ecology = 1,
    Improvement = 2
  }
}
