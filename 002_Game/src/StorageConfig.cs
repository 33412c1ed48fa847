/*
 * Whether a structure has input and output storage, with a capacity map by resource id for each
 * side.
 */
using System.Collections.Generic;

namespace Game
{
  public struct StorageConfig
  {
    public bool HaveInputStorage;
    public bool HaveOutputStorage;
    
    public IReadOnlyDictionary<string, int> InputStorageCapacity;
    public IReadOnlyDictionary<string, int> OutputStorageCapacity;
  }
}
