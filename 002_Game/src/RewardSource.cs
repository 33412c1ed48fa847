/*
 * Byte-sized origin of a reward, with Undefined as the zero default.
 */
namespace Game
{
  public enum RewardSource : byte
  {
    Undefined,
    DevelopMode,
    Quest
  }
}
