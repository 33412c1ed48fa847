/*
 * Entity that exposes a button position; FormProviderGuid appends the shared suffix to a raw guid.
 */
using EntityService;
using UnityEngine;

namespace Game.UI
{
    public interface IButtonPositionProvider : IEntity
    {
        Vector3 GetButtonPosition();

        public static string FormProviderGuid(string rawGuid) => rawGuid + ButtonPositionProvider.PositionProviderSuffix;
    }
}
