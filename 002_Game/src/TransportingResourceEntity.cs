/*
 * A crate on the belts, holding the resource portion it carries, the length it takes up on a belt,
 * and a model whose position is published through PositionProperty. Disposal destroys the model
 * and disposes the position property.
 */
using System;
using UniRx;
using UnityEngine;

namespace Game
{
    public class TransportingResourceEntity : IDisposable
    {
        public ProductionResourcePortion Content;
        public float ItemLength;

        public Vector3 Position { get => PositionProperty.Value; set => PositionProperty.Value = value; }
        public Vector3ReactiveProperty PositionProperty = new Vector3ReactiveProperty();
        public CompositeDisposable LifecycleObject = new CompositeDisposable();

        private GameObject _model;

        public TransportingResourceEntity(ProductionResourcePortion content, float length, GameObject model)
        {
            _model = model;
            Content = content;
            ItemLength = length;
        }

        public void Dispose()
        {
            LifecycleObject.Dispose();
            UnityEngine.Object.Destroy(_model);
            PositionProperty.Dispose();
        }

        public void SetVisibility(bool isVisible) => _model.SetActive(isVisible);
    }
}
