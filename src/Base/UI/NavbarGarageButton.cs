using Shared.Logic;
using UnityEngine;

namespace Base.UI {
	/// <summary>
	/// A button in the navigation bar of the hub and
	/// causes the garage to be shown under some circumstances.
	/// </summary>
	public class NavbarGarageButton : NavbarButton {
		/// <summary>
		/// Holds the most recently awakened instance.
		/// </summary>
		public static NavbarGarageButton I { get; private set; }

		private void Awake() {
			I = this; // Enable static access to this class.
		}
	}
}
