/*
 * Byte-sized reward kind; the development rewards use Currency for honey and Resource for soda.
 */
namespace Game
{
  public enum RewardType : byte
  {
    Undefined,
    Resource,
    Currency
  }
}
