using System;
using Game.UI;
using UnityEngine;

namespace Game.UI
{
    /// <summary>
    /// Entity that computes its position on every call. It is registered under the raw guid plus
    /// PositionProviderSuffix.
    /// </summary>
    public class ButtonPositionProvider : IButtonPositionProvider
    {
        public const string PositionProviderSuffix = "_position_provider";

        private readonly Func<Vector3> GetPositionFunc;
      
        public string Guid { get; private set; }
        
        public ButtonPositionProvider(string guid, Func<Vector3> getPositionFunc)
        {
            // For example, "shop" becomes "shop_position_provider".
            Guid = IButtonPositionProvider.FormProviderGuid(guid);
            GetPositionFunc = getPositionFunc;
        }

        public Vector3 GetButtonPosition() => GetPositionFunc.Invoke();
    }
}
