using UnityEngine;

namespace Base.UI {
	/// <summary>
	/// The button that triggers the opening of the
	/// options menu found in the hub.
	/// </summary>
	internal class OptionsButton : MonoBehaviour {
		[SerializeField]
		private GameObject m_optionsMenu;

		/// <summary>
		/// Open the options menu because the user tapped on the button.
		/// </summary>
		public void OpenMenu() {
			// Only opens the menu; closing it is handled elsewhere.
			m_optionsMenu.SetActive( true );
		}
	}
}
