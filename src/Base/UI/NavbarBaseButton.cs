using Shared.Logic;
using UnityEngine;

namespace Base.UI {
	/// <summary>
	/// Button in the navbar that brings the user back to the hub.
	/// </summary>
	public class NavbarBaseButton : NavbarButton {
		/// <summary>
		/// Holds the most recently awakened instance.
		/// </summary>
		public static NavbarBaseButton I { get; private set; }

		private void Awake() {
			// Only when the tutorial is finished does this button start out selected.
			I = this; // Enable static access to this class.
			if ( Player.TutorialProgress.Finished ) {
				InvertColors();
			}
		}
	}
}
