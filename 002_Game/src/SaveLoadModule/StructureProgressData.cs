/*
 * Saved record of one placed structure: its id, model, position and remaining work time.
 */
namespace Game.SaveLoadModule
{
    public class StructureProgressData
    {
        public string Id;
        public Vector3Data Position;

        public float RemainingWorkTime;

        public string ModelId;
    }
}
