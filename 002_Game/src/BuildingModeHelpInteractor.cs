/*
 * Shows the build-mode help window while a structure is selected and hides it on dispose. The hint
 * image with the rotate key is chosen for the four transporter ids and the plain image for all
 * others; the window itself only swaps its sprite.
 */
using EntityService;
using InteractorService;
using UIService;
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    public class BuildingModeHelpInteractor : Interactor
    {
#region Members

        private readonly IUIService             _uiService;
        private readonly EntityStorage          _entityStorage;

#endregion

#region Constructor

        public BuildingModeHelpInteractor(
            IUIService uiService,
            EntityStorage entityStorage)
        {
            _uiService           = uiService;
            _entityStorage       = entityStorage;
        }

#endregion


        public override void Init()
        {
            base.Init();

            IConstructionSelectionEntity selectionEntity = _entityStorage.GetSingleByType<IConstructionSelectionEntity>();
            string structureId = selectionEntity.SelectedStructureIdProperty.Value;

            BuildingModeHelpWindow buildingModeHelpWindow = _uiService.Show<BuildingModeHelpWindow>();

            // Only these four ids get the rotate hint; any other id, including an empty one, gets
            // the plain image.
            var needRotate = structureId == "conveyor_belt" || structureId == "liquid_pipe"
                || structureId == "light_gas_pipe" || structureId == "heavy_gas_pipe";

            buildingModeHelpWindow.SetWithRotate(needRotate);
        }

        public override void Dispose()
        {
            _uiService.Hide<BuildingModeHelpWindow>();
            base.Dispose();
        }
    }

    public class BuildingModeHelpWindow : UISimpleWindow
    {
        [SerializeField]   private Image   image;
            
        [SerializeField]   private Sprite  withRotate;
        [SerializeField]   private Sprite  withoutRotate;

        public void SetWithRotate(bool value)
        {
            image.sprite = value ? withRotate : withoutRotate;
        }
    }
}
