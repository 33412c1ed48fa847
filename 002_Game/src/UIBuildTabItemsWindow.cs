using Game.UI;
using UIService;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// The grid of buildings of the chosen category; the interactor spawns the cells into
    /// CellsContainer.
    /// </summary>
    public class UIBuildTabItemsWindow : UISimpleWindow
    {
        [SerializeField] private ButtonsProvider buttonsProvider;
        [SerializeField] private Transform cellsContainer;

        public IButtonsProvider ButtonsProvider => buttonsProvider;
        public Transform CellsContainer => cellsContainer;
    }
}
