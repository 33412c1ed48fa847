/*
 * Penalty kinds with fixed values: Relationship 0 and EnergyHoney 1.
 */
namespace Game.QuestModule
{
  public enum FinesType
  {
    Relationship = 0,
    EnergyHoney = 1
  }
}
