/*
 * Exposes the window's serialized close and destroy buttons through read-only properties, for the
 * code that attaches their listeners.
 */
using UIService;
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
	public class UIBuildMenuWindow : UISimpleWindow
	{
		[SerializeField]
		private Button closeButton;
		public Button CloseButton => closeButton;
		
		[SerializeField]
		private Button destroyButton;

		public Button DestroyButton => destroyButton;
	}
}
