/*
 * Splits incoming crates across several parallel belt tracks, and redirects a crate to another
 * exit when a track's exit cannot pass it on. The constructor pairs each track with an input port
 * and an end port, registers both on the shared structure, and makes the end port the track's
 * downstream receiver. Input ports call TryReceiveItem, which fills the tracks round-robin, and
 * TransportationTick moves the tracks. Crates reaching a track end go to its end port, which falls
 * back to TrySendToOtherExit.
 */
using System;
using Game.Systems;
using UniRx;
using UnityEngine;

namespace Game
{
    public class BalancerEntity : IDisposable, ITransportationTickReceiver
    {
        public readonly CompositeDisposable LifecycleObject = new CompositeDisposable();
        public readonly TransportingStructure Structure;

        private readonly int _tracksCount;
        private readonly ConveyorBeltEntity[] _tracks;
        private readonly BalancerReceivePort[] _receivePorts;
        private readonly BalancerTrackEndPort[] _tracksEndPorts;

        /// <summary>
        /// Track that the next incoming crate is offered to first. It advances by one after every
        /// TryReceiveItem call, whether or not the crate was placed, so with three tracks the first
        /// choices run 0, 1, 2, 0.
        /// </summary>
        private int _sendingPortIndex = 0;

        public BalancerEntity(
            TransportingStructure structure,
            ConveyorBeltEntity[] tracks,
            PortPosition[] receivePortPositions)
        {
            Structure = structure;

            _tracksCount = tracks.Length;
            _tracks = tracks;
            _receivePorts = new BalancerReceivePort[_tracksCount];
            _tracksEndPorts = new BalancerTrackEndPort[_tracksCount];

            // receivePortPositions needs at least one entry per track; the same position serves as
            // both the input port and the output port of track i.
            for (int i = 0; i < _tracksCount; i++)
            {
                PortPosition trackPosition = receivePortPositions[i];
                ConveyorBeltEntity track = tracks[i];

                BalancerReceivePort receivePort = new BalancerReceivePort(this, track, trackPosition, track.TransportationConfig);
                Structure.InputPorts.Add(receivePort);
                _receivePorts[i] = receivePort;

                BalancerTrackEndPort trackEndPort = new BalancerTrackEndPort(i, this, track, trackPosition, track.TransportationConfig);
                Structure.OutputPorts.Add(trackEndPort);
                _tracksEndPorts[i] = trackEndPort;

                // Without a receiver, the track's front crate would stop fully on the belt instead
                // of leaving through the end port.
                track.OnConnectedPortChanged(trackEndPort);
            }
        }

        public bool TryReceiveItem(TransportingResourceEntity crate, float initPos)
        {
            bool isPlaced;

            if (_tracks[_sendingPortIndex].TryAddItem(crate, initPos))
            {
                isPlaced = true;
            }
            else
            {
                int trackIndex = _sendingPortIndex;
                // Walks forward from the preferred track, wrapping past the last index to 0, until
                // a track accepts or the walk is back at the preferred index.
                do
                {
                    trackIndex = (trackIndex + 1) % _tracksCount;
                    isPlaced = _tracks[trackIndex].TryAddItem(crate, initPos);
                }
                while (isPlaced == false && trackIndex != _sendingPortIndex);
            }

            _sendingPortIndex = (_sendingPortIndex + 1) % _tracksCount;

            return isPlaced;
        }

        public void Dispose()
        {
            LifecycleObject.Dispose();

            foreach (BalancerReceivePort port in _receivePorts)
            {
                port.Dispose();
            }

            foreach (BalancerTrackEndPort port in _tracksEndPorts)
            {
                port.Dispose();
            }

            foreach (ConveyorBeltEntity track in _tracks)
            {
                track.Dispose();
            }
        }

        //Called by track if it is full
        public bool TrySendToOtherExit(TransportingResourceEntity crate, float initPos, int initTrackIndex)
        {
            bool wasSent = false;

            // Starts at the track after the full one and wraps around. Exits with no connected
            // receiver are skipped, and the walk ends once a receiver takes the crate or it is
            // back at initTrackIndex.
            int index = initTrackIndex;
            do
            {
                index = (index + 1) % _tracksCount;
                BalancerTrackEndPort trackEndPort = _tracksEndPorts[index];
                if (trackEndPort.ReceiverConnected)
                {
                    wasSent = trackEndPort.Receiver.TryAddItem(crate, initPos);
                }
            }
            while (!wasSent && index != initTrackIndex);

            return wasSent;
        }

        public void TransportationTick(float dt)
        {
            for (int i = 0; i < _tracksCount; i++)
            {
                _tracks[i].TransportationTick(dt);
            }
        }
    }
}
