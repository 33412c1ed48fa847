/*
 * Empty marker types that implement Services.IFlagEntity, each naming one flag by its type.
 * StopBuildingPlacementCommand, for example, resolves such a type to a boolean reactive property
 * through the flags manager.
 */
namespace Game
{
    public class BlockCameraControlsFlag : Services.IFlagEntity {}
    public class StructureLockMapInUseFlag: Services.IFlagEntity { }
    public class SkipTutorialFlag: Services.IFlagEntity { }
    public class BlockConstructionCancellationFlag: Services.IFlagEntity { }
    public class BlockSelectionFlag: Services.IFlagEntity { }
    public class UiClicksDisableFlag: Services.IFlagEntity { }
    public class DisableInstallationBreaks: Services.IFlagEntity { }
    public class PauseFlag: Services.IFlagEntity { }
    public class ImportantWindowFocusFlag: Services.IFlagEntity { }
    public class BriefingInProcessFlag: Services.IFlagEntity { }
}
