// Stand-in for the A* Pathfinding Project's AstarPath (global namespace): the scene's pathfinder, with no graph to scan
// since the AIPath stand-in walks straight lines.
using UnityEngine;

public class AstarPath : MonoBehaviour
{
    public static AstarPath active;

    public void Scan()
    {
    }

    private void Awake() => active = this;
}
