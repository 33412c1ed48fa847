/*
 * Shows the HUD quest window for the injected quest and keeps its progress label current. It
 * tracks the first key of ToCompleteValue, shows that resource's icon and a "progress/target"
 * label, then refreshes the label from ProgressCount replacements. The subscription lives in
 * CompositeDisposable; Dispose hides the window before the base disposal.
 */
using System.Linq;
using InteractorService;
using Services;
using UIService;
using Game.QuestModule;
using UniRx;

namespace Game
{
    public class UIGameHudActiveQuestInteractor : Interactor
    {
        private readonly ISpriteAssetManager _spriteManager;
        private readonly IUIService _uiService;
        private readonly IQuest _currentQuest;

        public UIGameHudActiveQuestInteractor(
            ISpriteAssetManager spriteManager,
            IUIService uiService,
            IQuest currentQuest
        )
        {
            _spriteManager = spriteManager;
            _uiService = uiService;
            _currentQuest = currentQuest;
        }

        public override void Init()
        {
            base.Init();
        
            var window = _uiService.Show<UIGameHudActiveQuestWindow>();

            var toCompleteValue = _currentQuest.ToCompleteValue;
            // First throws on a quest with no goals; a quest with several goals shows only the
            // first key.
            var taskResourceId = toCompleteValue.Keys.First();
            var taskResourceValue = toCompleteValue[taskResourceId];
            
            var sprite = _spriteManager.GetSprite(taskResourceId, false);
            
            window.SetIcon(sprite);
            // For example, progress 3 with a target of 10 reads "3/10". The indexer throws if
            // ProgressCount has no entry for the key.
            window.UpdateProgress($"{_currentQuest.ProgressCount[taskResourceId]}/{taskResourceValue}");
            // Only replacements of the shown resource's entry refresh the label; adds or removes
            // are not observed.
            _currentQuest.ProgressCount
            .ObserveReplace()
            .Where(x => x.Key == taskResourceId)
            .Subscribe(x =>
            {
                window.UpdateProgress($"{x.NewValue}/{taskResourceValue}");
            })
            .AddTo(CompositeDisposable);

        }

        public override void Dispose()
        {
            _uiService.Hide<UIGameHudActiveQuestWindow>();
            base.Dispose();
        }
    }
}
