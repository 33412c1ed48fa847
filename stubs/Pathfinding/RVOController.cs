// Stand-in for the A* Pathfinding Project's local avoidance component (Pathfinding.RVO.RVOController): a type only.
using UnityEngine;

namespace Pathfinding.RVO
{
    public class RVOController : MonoBehaviour
    {
    }
}
