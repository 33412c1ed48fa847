/*
 * Opening tutorial state: it adds the flag that disables installation breaks and stores it in a
 * stat, zooms and centres the camera on the fixed spot of the tutorial building, then shows two
 * introductory messages in a row, the second advancing the machine on continue.
 */
using System;
using Services;
using UnityEngine;

namespace Game.Tutorial
{
	public class TutorialInitState : TutorialState
	{
		public override bool CameraLockRequired => false;

		private readonly ModelService.IModelStorage _modelStorage;
		private readonly CommandService.ICommandStorage _commandStorage;

		private UITutorialStepWindow.CharacterDisplayInfo _characterInfo;

		public TutorialInitState(InjectProtocol injectProtocol, TutorialStateMachine stateMachine, 
			ModelService.IModelStorage modelStorage, CommandService.ICommandStorage commandStorage) 
			: base(injectProtocol, stateMachine)
		{
			_modelStorage = modelStorage;
			_commandStorage = commandStorage;
		}

		protected override void OnEnter()
		{
			// The flag is kept in the stats rather than in CompositeDisposable, so leaving this
			// state does not release it here.
			var disableInstallationBreaksFlag = Flags.AddFlag<DisableInstallationBreaks>();
			Stats.Set("disable_breaks_flag", disableInstallationBreaksFlag);
			
			var tutorialBuildingId = StateMachine.Stats.Get<string>("construct_tutorial_building")
				.Value;

			_characterInfo = GetTutorialCharacterInfo();
			
			var camera = EntityStorage.GetSingleByType<CameraEntity>();
			// The camera targets the first of the building's fixed positions; the command turns
			// its grid position and orientation into the centre of the structure's view.
			var fixedStructureDefinition = _modelStorage.GetItem<StructureLockMapModel>(tutorialBuildingId).FixedPositions[0];
			
			var sceneLocationEntity = EntityStorage.GetSingleByType<SceneLocationEntity>();
			var lookPosition = _commandStorage.Get<DefineGridCoordinatesCommand>().CalculateStructureViewCenter(
				tutorialBuildingId, 
				fixedStructureDefinition.Orientation,
				sceneLocationEntity, 
				fixedStructureDefinition.GridPos
			);
			
			camera.SetZoom(0.35f);
			camera.SetLookPosition(lookPosition);
			
			var footnote = Localization.Get("tutorial_intro_1");
			// The {instructor_name} placeholder takes the tutorial character's name.
			footnote = footnote.Replace("{instructor_name}", _characterInfo.CharacterName);
			
			ShowStep(new TutorialStepInteractor.DisplayProtocol
			{
				CharacterInfo = _characterInfo,
				Text = footnote,
				ContinueAction = ShowSecondMessage
			});
		}
		
		private void ShowSecondMessage()
		{
			ShowStep(new TutorialStepInteractor.DisplayProtocol
			{
				CharacterInfo = _characterInfo,
				Text = Localization.Get("tutorial_intro_2"),
				ContinueAction = MoveNext
			});
		}
	}
}
