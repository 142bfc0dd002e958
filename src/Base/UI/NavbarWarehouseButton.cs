using Shared.Logic;
using Shared.Tutorial;
using UnityEngine;

namespace Base.UI {
	/// <summary>
	/// A button in the navigation bar of the hub and
	/// causes the warehouse to be shown under some circumstances.
	/// </summary>
	public class NavbarWarehouseButton : NavbarButton {
		/// <summary>
		/// Holds the most recently awakened instance.
		/// </summary>
		public static NavbarWarehouseButton I { get; private set; }

		private void Awake() {
			I = this; // Enable static access to this class.
		}
	}
}
