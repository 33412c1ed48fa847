namespace Game
{
    /// <summary>
    /// Lives while no building is selected (EmptySelectedBuildingState). The code gives it no
    /// behaviour; building info cards are opened by UIGameHudInteractor.
    /// </summary>
    public class BuildInfoInteractor : InteractorService.Interactor
    {
    }
}
