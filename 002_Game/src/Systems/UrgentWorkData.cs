/*
 * A list of structures paired with a current unit.
 */
using System.Collections.Generic;
using Game.Units;

namespace Game.Systems
{
  public struct UrgentWorkData
  {
    public List<StructureEntity> Structures;
    public UnitEntity CurrentUnit;
  }
}
