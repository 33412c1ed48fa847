/*
 * Wraps the scene's AstarPath so code going through the entity storage can rescan the navigation
 * graph, and destroys the host object on dispose.
 */
using System;
using UnityEngine;
using EntityService;
using Pathfinding;

namespace Game.Navigation
{
    public class AStarEntity : MonoBehaviour, IEntity
    {
        public string Guid => nameof(AStarEntity);
        
        [SerializeField] private AstarPath astarPath;

        public void UpdateMap() => astarPath.Scan();

        public void Dispose() => Destroy(gameObject);
    }
}
