/*
 * Defines a group of assets that the provider loads during initialization.
 */
using Cysharp.Threading.Tasks;

namespace Services
{
    public interface IAssetGroupData
    {
        UniTask Load();
    }
}
