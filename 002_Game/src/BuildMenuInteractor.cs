namespace Game
{
    /// <summary>
    /// Lives while no building is selected (EmptySelectedBuildingState). The build menu itself is
    /// run by UIBuildMenuInteractor, so this one has nothing of its own to do.
    /// </summary>
    public class BuildMenuInteractor : InteractorService.Interactor
    {
    }
}
