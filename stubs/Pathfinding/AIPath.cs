// Stand-in for the A* Pathfinding Project's AIPath movement script: with no navigation graph, it moves its transform
// toward destination in a straight line at maxSpeed each frame while it is not stopped.
using UnityEngine;

namespace Pathfinding
{
    public class AIPath : MonoBehaviour
    {
        public float maxSpeed = 1f;
        public float endReachedDistance = 0.2f;
        public bool isStopped;

        public Vector3 destination { get; set; } = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);

        /// <summary>A straight line needs no search, so a path is never pending.</summary>
        public bool pathPending => false;

        public float remainingDistance => Vector3.Distance(transform.position, destination);

        public bool reachedEndOfPath => remainingDistance <= endReachedDistance;

        public void SearchPath()
        {
        }

        private void Update()
        {
            if (isStopped || float.IsInfinity(destination.x))
                return;
            var offset = destination - transform.position;
            var step = maxSpeed * Time.deltaTime;
            transform.position = offset.magnitude <= step ? destination : transform.position + offset / offset.magnitude * step;
        }
    }
}
