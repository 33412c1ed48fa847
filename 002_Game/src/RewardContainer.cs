/*
 * Reward description: type, source, key, and a string or integer value.
 */
namespace Game
{
  public struct RewardContainer
  {
    public RewardType Type;
    public RewardSource Source;
    public string Key;
    public string StringValue;
    public int IntValue;
  }
}
