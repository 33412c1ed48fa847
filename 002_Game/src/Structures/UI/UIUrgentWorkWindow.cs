/*
 * Marker window type that UIUrgentWorkButtonInteractor looks up through the UI service to parent
 * its buttons.
 */
namespace Game.Structures.UI
{
    public class UIUrgentWorkWindow : UIService.UISimpleWindow { }
}
