using UIService;

namespace Game.WinWindow
{
    /// <summary>
    /// The screen shown when the tutorial is finished.
    /// </summary>
    public class UIWinWindow : UISimpleWindow
    {
    }
}
