using Cysharp.Threading.Tasks;
using UnityEngine;

namespace UIService
{
    /// <summary>
    /// Shows and hides the game's windows. There is one instance of each window type, created by
    /// InitAsync and reused by every call.
    /// </summary>
    public interface IUIService
    {
        UIRoot GetUIRoot { get; }

        UniTask InitAsync();

        T Show<T>() where T : UISimpleWindow;
        T Show<T>(Transform parent) where T : UISimpleWindow;
        T Hide<T>() where T : UISimpleWindow;
        T Get<T>() where T : UISimpleWindow;
    }
}
