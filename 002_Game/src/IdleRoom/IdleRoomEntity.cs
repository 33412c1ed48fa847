/*
 * Idle room entity. Init stores the room's transform, exit point and chief transform, and the
 * getters read them back, so Init must run before any getter. Guid is a fixed string, so every
 * instance reports the same id.
 */
using System;
using EntityService;
using UnityEngine;

namespace Game.IdleRoom
{
  public class IdleRoomEntity : IEntity
  {
    private Transform _transform;
    private Vector3 _exitPosition;
    private Transform _chiefTransform;

    public string Guid => nameof(IdleRoomEntity);

    public void Init(Transform transform, Vector3 exit, Transform chief)
    {
      _transform = transform;
      _exitPosition = exit;
      _chiefTransform = chief;
    }
    
    public Vector3 GetRoomPosition()
    {
      return _transform.position;
    }

    public Vector3 GetRandomRoomPosition()
    {
      // The integer Random.Range excludes its upper bound, so x is a whole number from -3 to 2 and
      // z from -4 to 3, in world units from the room centre.
      var x = UnityEngine.Random.Range(-3, 3);
      var z = UnityEngine.Random.Range(-4, 4);
      return _transform.position + new Vector3(x, 0, z);
    }

    public Vector3 GetExitPosition()
    {
      return _exitPosition;
    }
    
    public Transform GetChiefPosition()
    {
      return _chiefTransform;
    }
  }
}
