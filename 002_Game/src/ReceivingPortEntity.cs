/*
 * Defines a value key for one side of a grid cell, and a receiving port that acts as an end point.
 * PortPosition compares by grid position and side, so it can be compared and used as a key in
 * hash-based collections. When an item is handed to ReceivingPortEntity, its content goes into the
 * owning structure's input storage and the item entity is disposed.
 */
using System;
using UnityEngine;

namespace Game
{
	public struct PortPosition : IEquatable<PortPosition>
	{
		public Vector2Int GridPos;
		public CellSide CellSide;

		/// <summary>
		/// Gives the neighbouring cell's facing side: if the side's vector is (1,0), position (2,3)
		/// becomes (3,3) with the opposite side.
		/// </summary>
		public PortPosition ToOpposite()
		{
			var newSide = CellSide.ToOpposite();
			var newPos = GridPos + CellSide.ToVector2Int();

			return new PortPosition { CellSide = newSide, GridPos = newPos };
		}

		public override bool Equals(object obj)
		{
			return obj is PortPosition && Equals((PortPosition)obj);
		}

		public bool Equals(PortPosition p)
		{
			return GridPos == p.GridPos && CellSide == p.CellSide;
		}

		public override int GetHashCode()
		{
			// Hashes the same two fields Equals compares, so equal positions always hash equally.
			return (GridPos, CellSide).GetHashCode();
		}

		public static bool operator ==(PortPosition lhs, PortPosition rhs)
		{
			return lhs.Equals(rhs);
		}

		public static bool operator !=(PortPosition lhs, PortPosition rhs)
		{
			return !(lhs == rhs);
		}

		public override string ToString()
		{
			return $"{GridPos}:{CellSide}";
		}
	}

	public class ReceivingPortEntity : StructurePortEntity, IReceivingPort
	{
		public float MaxOverlayPosition => float.MaxValue;
		public bool IsEndPoint => true;

		private IStorage InputStorage => Structure.InputStorage;

		public ReceivingPortEntity(TransportingStructure structure, PortConfig portConfig) : base(structure, portConfig)
		{
		}

		public bool TryAddItem(TransportingResourceEntity item, float initPos = 0)
		{
			if (InputStorage == null)
			{
				if (Application.isEditor)
					Debug.LogError($"structure {Structure.ModelId} has no storage");
				return false;
			}

			// The item is disposed only after the storage accepts its content; on rejection it
			// stays with the caller.
			if (InputStorage.TryAddResource(item.Content, out _, true))
			{
				item.Dispose();
				return true;
			}

			return false;
		}

		public void Dispose()
		{
		}

		public void ReceivingTick(float dt)
		{
		}

		/// <summary>
		/// Always reports no exit port, so nothing travels past this port.
		/// </summary>
		public bool TryGetExitPort(out ISendingPort exitPort)
		{
			exitPort = default;
			return false;
		}
	}
}
