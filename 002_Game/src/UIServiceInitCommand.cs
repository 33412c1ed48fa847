/*
 * Initializes the UI service asynchronously, then drops its reference to it, so a second run of
 * DoAsync finds no service.
 */
using CommandService;
using Cysharp.Threading.Tasks;
using UIService;

namespace Game
{
    public class UIServiceInitCommand : Command
    {
        public override string Id => nameof(UIServiceInitCommand);

        private IUIService _uiService;
        
        public UIServiceInitCommand(IUIService uiService)
        {
            _uiService = uiService;
        }
        
        protected override async UniTask DoAsync()
        {
            await _uiService.InitAsync();

            _uiService = null;
        }
    }
}
