/*
 * Entity that reports the current Rect of one RectTransform under the guid it is given, unchanged.
 * FormRectGuid builds a key from the window type's full name and an element id.
 */
using Game.Utils;
using UIService;
using UnityEngine;

namespace Game.UI
{
    public class ElementRectProvider : IRectDataProvider
    {
        private readonly RectTransform _rectTransform;
        
        public string Guid { get; private set; }

        public ElementRectProvider(string guid, RectTransform transform)
        {
            Guid = guid;
            _rectTransform = transform;
        }

        public Rect GetRect() => _rectTransform.GetRect();

        public static string FormRectGuid<T>(string rectId) where T : UISimpleWindow
        {
            return $"{typeof(T)}_{rectId}_rect_provider";
        }
    }
}
