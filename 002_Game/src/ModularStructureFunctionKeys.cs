/*
 * Function keys for produce, receive and storage, plus a colon separator character.
 */
namespace Game
{
  public static class ModularStructureFunctionKeys
  {
    public const string ProduceKey = "produce";
    public const string ReceiveKey = "receive";
    public const string StorageKey = "storage";
    
    public const char SplitSymbol = ':';
  }
}
