/*
 * Shows three messages from the tutorial character in turn, each continue action showing the next
 * and the third advancing the state machine, without locking the camera.
 */
using Services;
using UnityEngine;

namespace Game.Tutorial
{
	public class TutorialPreFinalState : TutorialState
	{
		public override bool CameraLockRequired => false;

		private UITutorialStepWindow.CharacterDisplayInfo _characterInfo;

		public TutorialPreFinalState(InjectProtocol injectProtocol, TutorialStateMachine stateMachine) 
			: base(injectProtocol, stateMachine)
		{
		}

		protected override void OnEnter()
		{
			_characterInfo = GetTutorialCharacterInfo();

			var footnote = Localization.Get("pre_final_tutorial_text_1");
			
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
				Text = Localization.Get("pre_final_tutorial_text_2"),
				ContinueAction = ShowThirdMessage
			});
		}
		
		private void ShowThirdMessage()
		{
			ShowStep(new TutorialStepInteractor.DisplayProtocol
			{
				CharacterInfo = _characterInfo,
				Text = Localization.Get("pre_final_tutorial_text_3"),
				ContinueAction = MoveNext
			});
		}
	}
}
