/*
 * Tech card tutorial variant that guides every settable parameter to the middle of its slider,
 * then waits until the building's resulting reaction coefficient exceeds 0.9 before a final
 * message whose continue action closes modal windows and advances the machine.
 */
using Cysharp.Threading.Tasks;
using Game.UI;
using UnityEngine;

namespace Game.Tutorial
{
	public class TechCardBalanceTutorialState : TechCardTutorialBase
	{
		public override bool CameraLockRequired => true;

		/// <summary>
		/// A coefficient of 0.5 places the hand target at the centre of each slider row, since
		/// the base maps coefficient 0.5 to the row centre.
		/// </summary>
		public override float TargetParameterCf => 0.5f;

		/// <summary>
		/// Same building stat key as the repair and control states.
		/// </summary>
		protected override ModularStructure ConstructedBuilding =>
			Stats.Get<ModularStructure>("second_tutorial_building_link").Value;

		public TechCardBalanceTutorialState(InjectProtocol injectProtocol, CommandService.ICommandStorage commandStorage, 
			ModelService.IModelStorage modelStorage, Services.IFlagsManager flags, 
			TutorialStateMachine stateMachine) : base(injectProtocol, commandStorage, 
			modelStorage, stateMachine)
		{
		}

		protected override void ShowInitialMessage(Vector2 clickPos)
		{
			var displayProtocol = new TutorialStepInteractor.DisplayProtocol
			{
				CharacterInfo = _characterDisplayInfo,
				Text = Localization.Get("techcard_balance_tutorial_advice_1"),
				HandAdviceInfo = new TutorialHandAdviceInfo(clickPos),
				HighlightZone = GetRestrictionZoneRect("game_view_only"),
			};
			
			ShowStep(displayProtocol);
		}

		/// <summary>
		/// Called by the base once every settable slider is near its target. The tech card window
		/// rect is read before waiting, so the final highlight uses the rect from that moment; the
		/// wait polls ResultingReactionCoef each frame, and a cancellation from Exit makes the
		/// method return without showing a step.
		/// </summary>
		protected override async void OnParametersSet()
		{
			var token = _cancellationTokenSource.Token;
			
			var productionModule = ConstructedBuilding.Modules[StructureModuleType.Production] as ProductionModule;
			var situationParameters = productionModule.SituationParameters;

			var speedMinMaxZoneRect = _getUiProviderCommand.GetRectProvider("tech_card_window").GetRect();

			await UniTask.WaitUntil(() => situationParameters.ResultingReactionCoef > 0.9f || token.IsCancellationRequested);

			if (token.IsCancellationRequested)
				return;
			
			var displayProtocol = new TutorialStepInteractor.DisplayProtocol
			{
				CharacterInfo = _characterDisplayInfo,
				Text = Localization.Get("techcard_balance_tutorial_advice_2"),
				HighlightZone = speedMinMaxZoneRect,
				ContinueAction = EndTutorial
			};
			ShowStep(displayProtocol);
		}
	}
}
