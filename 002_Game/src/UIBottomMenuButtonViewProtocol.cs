/*
 * Setup for a bottom-menu button: observable selection, click and dispose commands, and separate
 * styles for the selected and deselected states.
 */
using UniRx;

namespace Game
{
  public struct UIBottomMenuButtonViewProtocol
  {
    public ReactiveProperty<bool> IsSelected;
    public ReactiveCommand DisposeCommand;
    public ReactiveCommand ClickCommand;
    public BottomMenuButtonStyle SelectSettings;
    public BottomMenuButtonStyle DeselectSettings;
  }
}
