/*
 * Empty marker type that implements IFlagEntity and holds no data or behavior.
 */
using Services;

namespace Game
{
    public class BuildingUIInfoMenuBlockerFlag : IFlagEntity
    {
    }
}
