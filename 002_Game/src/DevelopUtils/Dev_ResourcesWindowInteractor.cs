/*
 * Development interactor that shows the resources window and keeps its honey and soda readouts in
 * step with session data. Init finds the single SessionDataContainer entity, hooks the honey
 * currency stat's change event, writes the stat's current value once, and subscribes to the
 * sodium_carbonate resource property. Both subscriptions are added to the interactor's
 * CompositeDisposable, so disposing it detaches them.
 */
using System;
using Core;
using EntityService;
using InteractorService;
using UIService;
using UniRx;
using UnityEngine;

namespace Game.DevelopUtils
{
  public class Dev_ResourcesWindowInteractor : Interactor
  {
    private readonly EntityStorage _entityStorage;
    private readonly IUIService _uiService;
    
    private Dev_ResourcesWindow _window;

    public Dev_ResourcesWindowInteractor(EntityStorage entityStorage, IUIService uiService)
    {
      _entityStorage = entityStorage;
      _uiService = uiService;
    }

    public override void Init()
    {
      // The window is shown first because both handlers below write into it.
      _window = _uiService.Show<Dev_ResourcesWindow>();
      var data = _entityStorage.GetSingleByType<SessionDataContainer>();

      var honeyStat = data.Currency.Get("resource_honey", 0);
      honeyStat.OnValueChange += UpdateHoneyView;
      Disposable.Create(() => honeyStat.OnValueChange -= UpdateHoneyView).AddTo(CompositeDisposable);
      
      _window.UpdateResourceViews("resource_honey", honeyStat.Value.ToString());
      
      data.GetOrCreateResourceProperty("sodium_carbonate").Subscribe(UpdateSodaView).AddTo(CompositeDisposable);
    }

    private void UpdateSodaView(int value)
    {
      // Soda goes to the widget keyed resource_soda, not to the resource id sodium_carbonate.
      _window.UpdateResourceViews("resource_soda", value.ToString());
    }

    private void UpdateHoneyView(StatChangeData<int> changeData)
    {
      _window.UpdateResourceViews("resource_honey", changeData.NewValue.ToString());
    }
  }
}
