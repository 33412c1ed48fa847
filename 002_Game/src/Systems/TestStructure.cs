/*
 * A MonoBehaviour that only exposes public work-related fields and a stats container, with no
 * behaviour.
 */
using UnityEngine;
using Game.Units;

namespace Game.Systems
{
    public class TestStructure : MonoBehaviour
    {
        public bool IsBusy;
        public float WorkTime;
        public float RemainingWorkTime;
        public Transform WorkPosition;
        public UnitActionType ActionType;
        public string Guid;
        public EntityService.EntityStats Stats = new EntityService.EntityStats();
    }
}
