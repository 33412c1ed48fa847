/*
 * Shows one building entry in a list as a pooled UI cell. OnSpawned binds a protocol object: it
 * stores the cell's transform on it, parents the cell, forwards clicks (with the model id) and
 * hovers to the protocol's commands, and fills the icon and labels. The protocol's DespawnCommand
 * sends the cell back to the pool, and the pool's OnDespawned removes the click listener before
 * the cell is reused. InitPool binds the factory to a memory pool built from the loaded prefab.
 */
using System;
using Cysharp.Threading.Tasks;
using Services;
using TMPro;
using Zenject;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniRx;
using Object = UnityEngine.Object;

namespace Game
{
	public class UIBuildingCellView : UIPoolItemView, IPoolable<UIBuildingCellViewProtocol, IMemoryPool>, IPointerEnterHandler, IPointerExitHandler
	{
		[SerializeField] private Button button;

		[SerializeField] private Image icon;

		[SerializeField] private TextMeshProUGUI buildingNameLabel;

		[SerializeField] private TextMeshProUGUI buildingCostLabel;

		[SerializeField] private GameObject imageBody;

		private UIBuildingCellViewProtocol _protocol;

		private IMemoryPool _pool;

		public void OnSpawned(UIBuildingCellViewProtocol protocol, IMemoryPool pool)
		{
			_protocol = protocol;
			_protocol.Transform = transform;
			_pool = pool;
			// Passing false keeps the cell's local position, rotation and scale instead of its
			// world position.
			transform.SetParent(_protocol.Parent, false);
			// The listener is removed when the cell is despawned, so a reused cell has only one.
			button.onClick.AddListener(() =>
			{
				// Once the command is disposed, a click does nothing.
				if(!_protocol.OnClickCommand.IsDisposed)
					_protocol.OnClickCommand.Execute(_protocol.ModelId);
			});

			_protocol.DespawnCommand
					 .Subscribe(x =>
					 {
						 Despawn();
					 })
					 .AddTo(_protocol.CompositeDisposable);

			// Without an icon the whole image body is hidden, not left showing an empty sprite.
			if (protocol.Icon == null)
			{
				imageBody.SetActive(false);
			}
			else
			{
				imageBody.SetActive(true);
				icon.sprite = protocol.Icon;
			}
			
			buildingNameLabel.text = protocol.BuildingName;
			
			// A cost of 5 shows as "x5".
			buildingCostLabel.text = $"x{protocol.Cost}";
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			// The hover commands are run with no null check, so the protocol must supply them.
			_protocol.OnMouseHoverCommandStart.Execute();
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			_protocol.OnMouseHoverCommandEnd.Execute();
		}

		private void Despawn()
		{
			// Clearing disposes the despawn subscription added in OnSpawned before the cell goes
			// back to the pool.
			_protocol.CompositeDisposable.Clear();
			_pool.Despawn(this);
		}

		public void OnDespawned()
		{
			button.onClick.RemoveAllListeners();
		}

		public static async UniTask InitPool(DiContainer container, IAssetProvider assetProvider)
		{
			// The prefab is loaded under the class name, which also names the transform group. Six
			// cells are created up front.
			string groupId = nameof(UIBuildingCellView);
			var go = await assetProvider.Load<GameObject>(groupId);
			var instance = go.GetComponent<UIBuildingCellView>();
			container.BindFactory<UIBuildingCellViewProtocol, UIBuildingCellView, Factory>()
				.FromPoolableMemoryPool<UIBuildingCellViewProtocol, UIBuildingCellView, Pool>(poolBinder => poolBinder
					.WithInitialSize(6)
					.FromComponentInNewPrefab(instance)
					.UnderTransformGroup(groupId));
		}

		public class Factory : PlaceholderFactory<UIBuildingCellViewProtocol, UIBuildingCellView>
		{
		}

		public class Pool : MonoPoolableMemoryPool<UIBuildingCellViewProtocol, IMemoryPool, UIBuildingCellView>
		{
		}
	}

	public class UIBuildingCellViewProtocol : IDisposable
	{
		public int Index;
		public string CategoryId;
		public string ModelId;
		public string BuildingName;
		public int Cost;
		public Transform Parent;
		public Sprite Icon;
		public ReactiveCommand<string> OnClickCommand;
		public ReactiveCommand DespawnCommand;
		public ReactiveCommand OnMouseHoverCommandStart;
		public ReactiveCommand OnMouseHoverCommandEnd;
		public CompositeDisposable CompositeDisposable;
		public Transform Transform;

		public void Dispose()
		{
			// Each member is disposed only if it is set, so a partly filled protocol can still be
			// disposed.
			OnClickCommand?.Dispose();
			DespawnCommand?.Dispose();
			OnMouseHoverCommandStart?.Dispose();
			OnMouseHoverCommandEnd?.Dispose();
			CompositeDisposable?.Dispose();
		}
	}
}
