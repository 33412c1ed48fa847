/*
 * Entity that exposes a Rect; FormProviderGuid appends "_rect_provider" to a raw id.
 */
using EntityService;
using UnityEngine;

namespace Game.UI
{
    public interface IRectDataProvider : IEntity
    {
        Rect GetRect();

        public static string FormProviderGuid(string rawGuid) => $"{rawGuid}_rect_provider";
    }
}
