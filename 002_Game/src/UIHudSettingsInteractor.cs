/*
 * Drives the settings window while it is open. Init shows the window, fills its sliders from the
 * saved settings and wires the close button to Dispose. It copies each slider change into the
 * settings with a forced notify, so listeners run even when the value repeats. SFX changes also
 * set the volume of each structure's audio source. A pause flag is held for as long as the
 * interactor's CompositeDisposable lasts.
 */
using UnityEngine;
using Zenject;
using InteractorService;
using UIService;
using EntityService;
using Game.UserData;
using Services;
using UniRx;

namespace Game
{
	public class UIHudSettingsInteractor : Interactor
	{
		private readonly EntityStorage _entityStorage;
		private readonly SettingsData _settingsData;
		private readonly IUIService _uiService;
		private readonly IFlagsManager _flags;

		public UIHudSettingsInteractor(
			EntityStorage entityStorage, 
			SettingsData settingsData, 
			IUIService uiService, 
			IFlagsManager flags)
		{
			_entityStorage = entityStorage;
			_settingsData = settingsData;
			_uiService = uiService;
			_flags = flags;
		}

		public override void Init()
		{
			base.Init();
			
			UIHudSettingsWindow window = _uiService.Show<UIHudSettingsWindow>();
			// These calls run before the subscriptions below, so any change events they raise
			// reach no handler here.
			window.SetMusicLevel(_settingsData.MusicLevel.Value);
			window.SetSFXLevel(_settingsData.SFXLevel.Value);
			window.SetMouseLevel(_settingsData.MouseLevel.Value);
			
			window.ButtonsProvider.Subscribe("close", this.Dispose);

			window.MusicValueChanged.Subscribe(f =>
			{
				_settingsData.MusicLevel.SetValueAndForceNotify(f);
			}).AddTo(CompositeDisposable);
			
			window.SFXValueChanged.Subscribe(f =>
			{
				var structureList = _entityStorage.GetSingleByType<EntitiesList<StructureEntity>>();

				foreach (var structure in structureList)
				{
					// Structures that lack a view or an audio source are skipped.
					if (structure == null || structure.StructureView == null || structure.StructureView.AudioSource == null) continue;

					var structureView = structure.StructureView;
					
					AudioSource audioSource = structureView.AudioSource;
					if(audioSource != null)
					{
						audioSource.volume = f;
					}
				}
				
				_settingsData.SFXLevel.SetValueAndForceNotify(f);
			}).AddTo(CompositeDisposable);
			
			window.MouseValueChanged.Subscribe(f =>
			{
				_settingsData.MouseLevel.SetValueAndForceNotify(f);
			}).AddTo(CompositeDisposable);
			
			_flags.AddTemporalFlag<PauseFlag>().AddTo(CompositeDisposable);
		}
		
		public override void Dispose()
		{
			_uiService.Hide<UIHudSettingsWindow>();
			base.Dispose();
		}
	}
}
