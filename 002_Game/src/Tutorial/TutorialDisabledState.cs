/*
 * Idle tutorial state: Enter, OnEnter and Exit do nothing, and the camera is not locked, so the
 * tutorial stays inert while it is current.
 */
using Services;

namespace Game.Tutorial
{
	public class TutorialDisabledState : TutorialState
	{
		public override bool CameraLockRequired => false;

		public TutorialDisabledState(InjectProtocol injectProtocol, TutorialStateMachine stateMachine) 
			: base(injectProtocol, stateMachine)
		{
		}

		public override void Enter(params object[] args)
		{
			
		}

		protected override void OnEnter()
		{
			
		}

		public override void Exit()
		{
			
		}
	}
}
