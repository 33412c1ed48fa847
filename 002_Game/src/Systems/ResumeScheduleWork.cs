/*
 * Message naming the unit whose scheduled work should resume.
 */
using Game.Units;
using UnityEngine;

namespace Game.Systems
{
  public struct ResumeScheduleWork
  {
    public UnitEntity UnitEntity;
  }
}
