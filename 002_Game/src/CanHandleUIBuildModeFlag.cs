/*
 * Empty marker flag; GameplayEntity honors build mode toggle requests only while this flag is
 * present.
 */
using Services;

namespace Game
{
    public class CanHandleUIBuildModeFlag : IFlagEntity
    {
    }
}
