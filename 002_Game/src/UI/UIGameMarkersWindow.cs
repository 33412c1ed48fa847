/*
 * Window whose only behaviour is exposing its serialized host RectTransform through Host.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using Services;
using UIService;
using Zenject;
using UnityEngine.UI;
using UniRx;


namespace Game.UI
{
    public class UIGameMarkersWindow : UISimpleWindow
    {
        [SerializeField] private RectTransform host;

        public RectTransform Host => host;
    }
}
