/*
 * Port kind plus belt speed; two configs are compatible when their port kinds match, whatever
 * their speeds.
 */
using UnityEngine;
using UniRx;
using Game.Systems;

namespace Game
{
    public struct PortTransportationConfig
    {
        public PortType PortType;
        public float FlowSpeed;

        public bool IsCompatible(PortTransportationConfig other) => PortType == other.PortType;
    }
}
