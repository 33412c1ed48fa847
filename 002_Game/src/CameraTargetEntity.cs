/*
 * Wraps a Transform for the camera to follow, with a fresh random GUID per instance; CameraEntity
 * looks it up by type each tick.
 */
using EntityService;
using UnityEngine;

namespace Game
{
    public class CameraTargetEntity : IEntity
    {
        public readonly Transform TargetTransform;
        
        private readonly string _guid;
        public string Guid => _guid;

        public CameraTargetEntity(Transform target)
        {
            _guid = System.Guid.NewGuid().ToString();
            TargetTransform = target;
        }
    }
}
