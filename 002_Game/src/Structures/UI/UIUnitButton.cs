/*
 * Pooled button that shows one unit's sprite, name, selected state, bubble position and a live
 * action icon, all taken from the UIUnitButtonProtocol passed at spawn. Clicks are forwarded to
 * the protocol's ClickCommand, and the protocol's DisposeCommand sends the button back to the pool
 * through Despawn. The action icon follows ActionSprite changes through an event handler that
 * Despawn removes, so a reused button does not react to an earlier protocol. InitPool must finish
 * before the Factory is used.
 */
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Cysharp.Threading.Tasks;
using EntityService;
using Game.Utils.MonoState.Core;
using Services;

namespace Game.Structures.UI
{
    public class UIUnitButton : MonoBehaviour, IPoolable<UIUnitButtonProtocol, IMemoryPool>
    {
        [SerializeField] private Button           button;
        [SerializeField] private Image            unitImage;
        [SerializeField] private Image            actionImage;
        [SerializeField] private TextMeshProUGUI  unitName;
        [SerializeField] private MonoStateGroup   selectedStateGroup;
        [SerializeField] private MonoStateGroup   bubblePosition;

        private UIUnitButtonProtocol _protocol;
        private IMemoryPool         _pool;

        public void OnDespawned()
        {
            _pool = null;
        }

        public void OnSpawned(UIUnitButtonProtocol protocol, IMemoryPool pool)
        {
            _protocol = protocol;
            _pool = pool;

            button.onClick.AddListener(()=>protocol.ClickCommand.Execute());
            // This subscription belongs to protocol.Disposable, not to the button, so it ends when
            // the protocol's owner disposes that collection.
            protocol.DisposeCommand.Subscribe((_) => Despawn()).AddTo(protocol.Disposable);

            // Passing worldPositionStays as false keeps the prefab's local layout under the new
            // parent.
            transform.SetParent(protocol.Parent, false);

            unitImage.sprite = _protocol.UnitSprite;
            actionImage.sprite = protocol.ActionSprite.Value;

            // State 1 marks a selected unit and state 0 an unselected one.
            selectedStateGroup.State = protocol.IsSelected ? 1 : 0;
            unitName.text = _protocol.UnitName;
            SetBubblePositionState(protocol.BubbleState);

            _protocol.ActionSprite.OnValueChange += UpdateActionSprite;
        }

        private void SetBubblePositionState(int state)
        {
            bubblePosition.State = state;
            // The action image's world rotation is set back to identity after the state switch, so
            // the icon is drawn unrotated after any bubble state change.
            actionImage.transform.rotation = Quaternion.identity;
        }

        private void UpdateActionSprite(StatChangeData<Sprite> data)
        {
            actionImage.sprite = data.NewValue;
        }


        public void Despawn()
        {
            button.onClick.RemoveAllListeners();
            _protocol.ActionSprite.OnValueChange -= UpdateActionSprite;
            _pool.Despawn(this);
        }

        public static async UniTask InitPool(DiContainer container, IAssetProvider assetProvider)
        {
            var prefab = await assetProvider.Load<GameObject>("UIUnitButton");
            container.BindFactory<UIUnitButtonProtocol, UIUnitButton, Factory>()
                .FromPoolableMemoryPool<UIUnitButtonProtocol, UIUnitButton, Pool>(poolBinder => poolBinder
                    .WithInitialSize(4)
                    .FromComponentInNewPrefab(prefab)
                    .UnderTransformGroup("UIUnitButton"));
        }


        public class Factory : PlaceholderFactory<UIUnitButtonProtocol, UIUnitButton>
        {
        }

        public class Pool : MonoPoolableMemoryPool<UIUnitButtonProtocol, IMemoryPool, UIUnitButton>
        {
        }
    }
}
