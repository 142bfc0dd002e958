using System.Collections;
using Base.Communication.Structs;
using Server;
using Shared.Tutorial;
using UnityEngine;
using UnityEngine.Networking;

namespace Base.UI {
	/// <summary>
	/// A button in the navigation bar of the hub and
	/// causes the profile screen to be shown under some circumstances.
	/// </summary>
	public class NavbarProfileButton : NavbarButton {
		public static NavbarProfileButton I { get; private set; }

		[SerializeField]
		private ProfileWindow m_profileWindow;

		private void Awake() {
			I = this; // Enable static access to this class.
		}

		/// <summary>
		/// The profile window opens only after the statistics request completes, and the tutorial
		/// gate in the base class is not applied.
		/// </summary>
		public override void ShowWindow() {
			StartCoroutine( IShowWindow() );
		}
		
		private IEnumerator IShowWindow() {
			UnityWebRequest request = Server.Server.Get( "profile/statistics" );
			yield return request.SendWebRequest();
			
			// The parsed statistics are handed to the window before it is activated, so it opens
			// with current data.
			PlayerStats stats = Server.Server.ParseResponse< PlayerStats >( request );
			m_profileWindow.Statistics = stats;
			
			MenuWindow[] windows = FindObjectsOfType< MenuWindow >();
			foreach ( MenuWindow window in windows ) {
				window.gameObject.SetActive( false );
			}

			BuildWindow[] buildWindows = FindObjectsOfType< BuildWindow >();
			BuildingMenuWindows.I.CloseMenuWindows();
			foreach ( BuildWindow window in buildWindows ) {
				FindObjectOfType< BuildWindow >().gameObject.SetActive( false );
			}

			// Selection changes only after the response arrives, not at the moment of the tap.
			InvertColors();
			m_profileWindow.gameObject.SetActive( true );
			if(TutorialActive) {
				Shared.Tutorial.Tutorial.I.DialogAction();
				TutorialActive = false;
			}
		}
	}
}
