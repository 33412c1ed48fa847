/*
 * Tracks whether a structure is occupied by one unit and where that unit should stand while
 * working. StartWork marks it busy and records the unit. Reset frees it and restores TimeLeft to
 * TotalTime, which the constructor sets from the same workTime.
 */
using Game.Units;
using UnityEngine;

namespace Game
{
    public class BusyModule : StructureModuleBase, IUnitInteractionModule
    {
        private Transform _workTransform;

        public bool IsBusy { get; private set; } = false;
        public float TotalTime { get; set; }
        public float TimeLeft { get; set; }
        /// <summary>
        /// Falls back to the structure view's transform when SetWorkTransform has not been called;
        /// WorkRotation falls back the same way.
        /// </summary>
        public Vector3 WorkPosition => _workTransform?.position ?? Structure.StructureView.Transform.position;

        public Quaternion WorkRotation => _workTransform?.rotation ?? Structure.StructureView.Transform.rotation;
        public UnitEntity AssignedUnitEntity { get; private set; }

        public BusyModule(int workTime, ModularStructure modularStructure) : base(modularStructure)
        {
            TotalTime = workTime;
            TimeLeft = workTime;
        }

        public void SetWorkTransform(Transform transform)
        {
            _workTransform = transform;
        }
        public void StartWork(UnitEntity unitEntity)
        {
            IsBusy = true;
            AssignedUnitEntity = unitEntity;
        }

        public void Reset()
        {
            IsBusy = false;
            TimeLeft = TotalTime;
            AssignedUnitEntity = null;
        }
    }
}
