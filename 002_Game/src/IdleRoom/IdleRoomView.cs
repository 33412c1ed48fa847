/*
 * Scene component exposing inspector-assigned transforms for the idle room's centre, its exit
 * point and the chief's spot.
 */
using UnityEngine;

namespace Game.IdleRoom
{
  public class IdleRoomView : MonoBehaviour
  {
    [SerializeField] private Transform center;
    [SerializeField] private Transform exitPosition;
    [SerializeField] private Transform chiefPosition;
    
    public Transform Center => center;
    public Transform ExitPosition => exitPosition;
    public Transform ChiefPosition => chiefPosition;
  }
}
