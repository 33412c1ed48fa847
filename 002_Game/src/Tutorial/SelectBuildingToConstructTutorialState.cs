/*
 * Guides the player to pick the tutorial's required building from the build menu. On entry it
 * blocks construction cancellation, fills the advice template with the building's category and
 * name, and starts an option-select interactor. The interactor pushes rect and click position
 * through one command, which redraws the advice, and fires the other when the selection is made,
 * which advances the machine.
 */
using Cysharp.Threading.Tasks;
using Game.UI;
using Services;
using UniRx;
using UnityEngine;
using Zenject;

namespace Game.Tutorial
{
	public class SelectBuildingToConstructTutorialState : TutorialState
	{
		public override bool CameraLockRequired => true;

		private readonly ModelService.IModelStorage _modelStorage;

		private readonly ReactiveCommand<UpdateAdviceProtocol> _updateAdviceCommand = new ReactiveCommand<UpdateAdviceProtocol>();
		private readonly ReactiveCommand _onSelectionCompleteCommand = new ReactiveCommand();
		
		private string _structureCategory;

		private string _adviceText;
		
		/// <summary>
		/// Read once in the constructor from the state machine's stats; it chooses both the model
		/// whose category is shown and the option the interactor waits for.
		/// </summary>
		private readonly string RequiredStructureId;

		public SelectBuildingToConstructTutorialState(InjectProtocol injectProtocol, TutorialStateMachine stateMachine, 
			ModelService.IModelStorage modelStorage) : base(injectProtocol, stateMachine)
		{
			_modelStorage = modelStorage;
			
			RequiredStructureId = StateMachine.Stats.Get<string>("construct_tutorial_building").Value;
		}

		protected override void OnEnter()
		{
			// The flag is tied to CompositeDisposable, so it is released together with the state's
			// other subscriptions.
			Flags.AddTemporalFlag<BlockConstructionCancellationFlag>()
				.AddTo(CompositeDisposable);
			
			var adviceTemplate = Localization.Get("tutorial_building_menu");
			_structureCategory = _modelStorage.GetItem<StructureModel>(RequiredStructureId).Category;
			
			// The {category} and {storage_name} placeholders take localized names; a template
			// lacking either placeholder keeps that part unchanged.
			_adviceText = adviceTemplate.Replace("{category}", Localization.Get(LocalizationKeys.ToCategoryName(_structureCategory)));
            _adviceText = _adviceText.Replace("{storage_name}", Localization.Get(LocalizationKeys.ToBuildingName(RequiredStructureId)));
			
			_updateAdviceCommand.Subscribe(ShowStep).AddTo(CompositeDisposable);
			_onSelectionCompleteCommand.Subscribe(_ => MoveNext()).AddTo(CompositeDisposable);

			var directInjectProtocol = new BuildingOptionSelectTutorialInteractor.DirectInjectProtocol()
			{
				RequiredStructureId = RequiredStructureId,
				UpdateWindowCommand = _updateAdviceCommand,
				OnCompleteCommand = _onSelectionCompleteCommand
			};
			
			var interactor = AddInteractor<BuildingOptionSelectTutorialInteractor>(directInjectProtocol);
			interactor.Init();
		}
		
		/// <summary>
		/// Overload taking the interactor's update; it builds a step pinned to the top-centre panel
		/// with the prepared text and passes it to the base DisplayProtocol overload.
		/// </summary>
		private void ShowStep(UpdateAdviceProtocol protocol)
		{
			var displayProtocol = new TutorialStepInteractor.DisplayProtocol
			{
				Text = _adviceText,
				HighlightZone = protocol.HighlightRect,
				HandAdviceInfo = new TutorialHandAdviceInfo(protocol.ClickPosition),
				CharacterInfo = GetTutorialCharacterInfo(),
				PanelPosition = MessagePanelPosition.TopCenter
			};
			
			base.ShowStep(displayProtocol);
		}
	}
}
