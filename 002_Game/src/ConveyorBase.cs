/*
 * Moves crates along a belt of fixed length 2, keeping them in a list where index 0 is the newest
 * crate nearest the start and the last index is the crate at the output end. TryAddItem inserts a
 * crate at the start only if it fits behind the rearmost one. TransportationTick advances every
 * crate by flow speed times dt, holds each behind the crate ahead, and hands the front crate to
 * the connected receiver once it reaches the end. Every move updates the crate's world position
 * through TransportationTrack, which must be set before any crate arrives.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace Game
{
    public abstract class ConveyorBase : IDisposable, IReceivingPort, ISendingPort
    {
        public ITransportationTrack TransportationTrack;
        public readonly CompositeDisposable LifecycleObject = new CompositeDisposable();
        public readonly TransportingStructure Structure;
        public float Length { get; private set; }
        public bool IsStartPoint { get; set; }
        public bool IsEndPoint { get; set; }
        CellSide IReceivingPort.CellSide => ReceivingPortOrientation;
        CellSide ISendingPort.CellSide => SendingPortOrientation;
        public Vector2Int WorldGridPos => Structure.GridPosition;

        public PortTransportationConfig TransportationConfig { get; set; }
        public PortType PortType => TransportationConfig.PortType;
        /// <summary>
        /// Free length before the rearmost crate. Senders read it to judge whether there is room,
        /// and upstream belts read it to let their front crate overhang into this one.
        /// </summary>
        public float MaxOverlayPosition => _items.Count == 0 ? Length : _items[0].StartPosition;

        protected class MovingItem
        {
            public TransportingResourceEntity Entity;
            /// <summary>
            /// Distance of the crate's rear from the belt start; the crate spans StartPosition to
            /// StartPosition plus its ItemLength.
            /// </summary>
            public float StartPosition;
        }

        private readonly List<MovingItem> _items = new List<MovingItem>();
        private readonly bool _hideItems = false;

        private IItemReceiver _outputReceiver;
        private bool _hasOutputConnection = false;

        public ConveyorBase(TransportingStructure structure, PortConfig config, bool hideItems = false)
        {
            _hideItems = hideItems;

            Structure = structure;
            Length = 2f;
            TransportationConfig = config.TransportationConfig;
        }

        public virtual bool TryAddItem(TransportingResourceEntity item, float initPos = 0f)
        {
            if (LifecycleObject.IsDisposed) return false;

            int count = _items.Count;
            float nextObjectStartPos = count == 0 ? Length : _items[0].StartPosition;
            float newStartPos = nextObjectStartPos - item.ItemLength;
            // initPos caps the position, so a crate carried over from upstream keeps its
            // overshoot. Example: a rearmost crate at 1.5, a length of 1 and initPos 0.3 give
            // min(0.5, 0.3) = 0.3; with the rearmost crate at 0.8 the result is -0.2 and the crate
            // is refused.
            newStartPos = Mathf.Min(newStartPos, initPos);

            if (newStartPos >= 0f)
            {
                _items.Insert(0, new MovingItem()
                {
                    Entity = item,
                    StartPosition = newStartPos
                });

                UpdatePosition(0);
                item.SetVisibility(!_hideItems);

                return true;
            }

            return false;
        }

        public virtual void TransportationTick(float dt)
        {
            if (LifecycleObject.IsDisposed) return;

            int count = _items.Count;
            if (count == 0) return;

            float nextObjectStartPos = Length;

            // Runs from the output end backwards, so each crate is clamped against the
            // already-moved crate ahead of it.
            for (int i = _items.Count - 1; i >= 0; i--)
            {
                MovingItem movingItem = _items[i];

                float shift = TransportationConfig.FlowSpeed * dt;
                float newStartPos = movingItem.StartPosition + shift;

                bool isOutput = i == count - 1;
                float itemLength = movingItem.Entity.ItemLength;

                if (isOutput)
                {
                    float maximumPos = Length;

                    if (_hasOutputConnection)
                    {
                        if (isOutput && newStartPos >= Length)
                        {
                            nextObjectStartPos = Length;
                            // The overshoot past the end becomes the crate's position on the
                            // receiver. On refusal the crate is clamped to Length and waits at the
                            // end.
                            if (_outputReceiver.TryAddItem(movingItem.Entity, newStartPos - Length))
                            {
                                _items.RemoveAt(i);
                                count--;
                                continue;
                            }
                        }
                        else
                        {
                            // Before reaching the end, the front crate may reach into the receiver
                            // by as much free length as the receiver reports.
                            maximumPos = Length - itemLength + _outputReceiver.MaxOverlayPosition;
                        }
                    }
                    else
                    {
                        // With nothing connected, the front crate stops fully on the belt; a crate
                        // of length 1 at 0.95 that moves by 0.1 is held at 1.0.
                        maximumPos = Length - itemLength;
                    }

                    newStartPos = Mathf.Min(newStartPos, maximumPos);
                }
                else
                {
                    newStartPos = Mathf.Min(newStartPos, nextObjectStartPos - itemLength);
                }

                nextObjectStartPos = newStartPos;
                movingItem.StartPosition = nextObjectStartPos;

                UpdatePosition(i);
            }
        }

        public void OnConnectedPortChanged(IReceivingPort receiver)
        {
            _outputReceiver = receiver;
            _hasOutputConnection = _outputReceiver != null;
        }

        public void Dispose()
        {
            // From here on, TryAddItem refuses and ticks do nothing; crates still on the belt are
            // disposed.
            LifecycleObject.Dispose();

            if (_items.Count != 0)
            {
                foreach (MovingItem movingItem in _items)
                {
                    movingItem.Entity.Dispose();
                }

                _items.Clear();
            }
        }

        protected virtual CellSide ReceivingPortOrientation => Structure.Orientation.ToOpposite();
        protected virtual CellSide SendingPortOrientation => Structure.Orientation;

        private void UpdatePosition(int itemIndex)
        {
            MovingItem movingItem = _items[itemIndex];
            // Converts belt distance to the fraction the track expects; 1.0 on a length-2 belt
            // maps to 0.5.
            float relativePosition = movingItem.StartPosition / Length;
            Vector3 worldPosition = TransportationTrack.GetWorldPosition(relativePosition);
            movingItem.Entity.PositionProperty.Value = worldPosition;
        }

        public void ReceivingTick(float dt)
        {
            // Moves the belt only while nothing is connected downstream, whereas SendingTick moves
            // it every time.
            if (!_hasOutputConnection)
                TransportationTick(dt);
        }

        public void SendingTick(float dt) => TransportationTick(dt);

        public bool TryGetExitPort(out ISendingPort exitPort)
        {
            exitPort = this;
            return true;
        }

        public bool TryGetMainTransferResource(out string resourceId)
        {
            resourceId = null;
            return false;
        }
    }
}
