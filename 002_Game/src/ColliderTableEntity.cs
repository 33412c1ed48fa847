/*
 * Maps integer collider keys to modular structures, so a collider id can be resolved back to its
 * structure. Each registration returns a handle whose disposal deletes that key. Registering a key
 * that is already present throws from Dictionary.Add. Dispose drops every entry without needing
 * the handles.
 */
using System;
using System.Collections.Generic;
using EntityService;
using UniRx;

namespace Game
{
    public class ColliderTableEntity : IEntity
    {
        public string Guid => nameof(ColliderTableEntity);

        private readonly Dictionary<int, ModularStructure> _clickableStructures = new Dictionary<int, ModularStructure>();

        public IDisposable AddClickableStructure(ModularStructure structure, int colliderKey)
        {
            _clickableStructures.Add(colliderKey, structure);

            return Disposable.Create(() => _clickableStructures.Remove(colliderKey));
        }

        public void Dispose()
        {
            _clickableStructures.Clear();
        }

        public bool TryDefineStructure(int colliderId, out ModularStructure structure) => _clickableStructures.TryGetValue(colliderId, out structure);
    }
}
