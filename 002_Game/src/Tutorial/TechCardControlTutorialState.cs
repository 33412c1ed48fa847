/*
 * Tech card tutorial variant whose slider target comes from a stat, read once in the constructor
 * with 0 as fallback, and whose finish highlights the production speed container at once with a
 * message that closes windows and advances on continue.
 */
using UnityEngine;

namespace Game.Tutorial
{
	public class TechCardControlTutorialState : TechCardTutorialBase
	{
		private float _targetParameterCf;
		
		public override float TargetParameterCf => _targetParameterCf;

		protected override ModularStructure ConstructedBuilding =>
			Stats.Get<ModularStructure>("second_tutorial_building_link").Value;

		public TechCardControlTutorialState(InjectProtocol injectProtocol, CommandService.ICommandStorage commandStorage, 
			ModelService.IModelStorage modelStorage, TutorialStateMachine stateMachine) 
			: base(injectProtocol, commandStorage, modelStorage, stateMachine)
		{
			// With the fallback of 0, the hand target sits half a scaled row width to the left of
			// the point that 0.5 maps to.
			_targetParameterCf = Stats.Get<float>("tech_card_parameter_value", 0f).Value;
		}

		protected override void ShowInitialMessage(Vector2 clickPos)
		{
			var displayProtocol = new TutorialStepInteractor.DisplayProtocol
			{
				CharacterInfo = _characterDisplayInfo,
				Text = Localization.Get("techcard_control_tutorial_advice_1"),
				HandAdviceInfo = new TutorialHandAdviceInfo(clickPos),
				HighlightZone = GetRestrictionZoneRect("game_view_only")
			};
			
			ShowStep(displayProtocol);
		}

		/// <summary>
		/// Unlike the balance variant, it shows the final step at once, without waiting on any
		/// production value.
		/// </summary>
		protected override void OnParametersSet()
		{
			var productionSpeedSequenceZone = _getUiProviderCommand.GetRectProvider("tech_card_production_speed_container").GetRect();
			
			var displayProtocol = new TutorialStepInteractor.DisplayProtocol
			{
				CharacterInfo = _characterDisplayInfo,
				HighlightZone = productionSpeedSequenceZone,
				ContinueAction = EndTutorial,
				Text = Localization.Get("techcard_control_tutorial_advice_2"),
			};
			
			ShowStep(displayProtocol);
		}
	}
}
