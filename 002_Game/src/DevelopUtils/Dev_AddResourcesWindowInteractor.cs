/*
 * Development interactor that shows the add-resources window and binds two of its buttons to
 * reward grants. Init takes ApplyRewardCommand from the command storage, builds a honey currency
 * reward of 10 and a soda resource reward of 1, shows the window, then subscribes each button by
 * id. Every click runs the command again with the same reward value.
 */
using CommandService;
using InteractorService;
using UIService;

namespace Game.DevelopUtils
{
  public class Dev_AddResourcesWindowInteractor : Interactor
  {
    private readonly ICommandStorage _commandStorage;
    private readonly IUIService _uiService;
    
    private Dev_AddResourceWindow _window;
    private ApplyRewardCommand _applyRewardCommand;


    public Dev_AddResourcesWindowInteractor(ICommandStorage commandStorage, IUIService uiService)
    {
      _commandStorage = commandStorage;
      _uiService = uiService;
    }

    public override void Init()
    {
      base.Init();
      _applyRewardCommand = _commandStorage.Get<ApplyRewardCommand>();

      var honeyReward = new RewardContainer()
      {
        Key = "resource_honey",
        IntValue = 10,
        Source = RewardSource.DevelopMode,
        Type = RewardType.Currency,
      };
      var sodaReward = new RewardContainer()
      {
        Key = "sodium_carbonate",
        IntValue = 1,
        Source = RewardSource.DevelopMode,
        Type = RewardType.Resource,
      };

      _window = _uiService.Show<Dev_AddResourceWindow>();
      // The soda button's id is resource_soda while its reward key is sodium_carbonate; only the
      // honey button's id equals its reward key.
      _window.ButtonsProvider.Subscribe("resource_honey", () => _applyRewardCommand.Execute(honeyReward));
      _window.ButtonsProvider.Subscribe("resource_soda", () => _applyRewardCommand.Execute(sodaReward));
    }
    

  }
}
