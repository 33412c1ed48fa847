using System.Collections.Generic;
using UIService;

namespace Game
{
    /// <summary>
    /// Tab window whose item list the resource tab interactor walks to bind each resource.
    /// </summary>
    public class UIResourceTabWindow : UISimpleWindow
    {
        public List<UIResourceTabItem> ResourceTabItems;
    }
}
