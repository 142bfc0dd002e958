using Shared.Logic;
using Shared.Tutorial;
using UnityEngine;
using UnityEngine.UI;

namespace Base.UI {
	/// <summary>
	/// A button in the navigation bar of the hub and causes a
	/// particular window to be shown under some circumstances.
	/// </summary>
	public class NavbarButton : MonoBehaviour {
		[SerializeField]
		private GameObject m_window;
		[SerializeField]
		private Image m_buttonBackground;
		[SerializeField]
		private Image m_buttonImage;
		[SerializeField]
		private Sprite m_buttonBackgroundSprite;
		[SerializeField]
		private Sprite m_buttonBackgroundSelectedSprite;

		/// <summary>
		/// Shared by every navbar button, so at most one shows the selected background at a time.
		/// </summary>
		public static NavbarButton SelectedButton;

		public bool TutorialActive;
		/// <summary>
		/// Restores the previous selection's normal sprite before marking this button selected.
		/// </summary>
		public void InvertColors() {
			if(SelectedButton != null) {
				SelectedButton.m_buttonBackground.sprite = SelectedButton.m_buttonBackgroundSprite;
			}
			SelectedButton = this;
			m_buttonBackground.sprite = m_buttonBackgroundSelectedSprite;
		}
		
		/// <summary>
		/// Show a particular window when the logic caused by this method
		/// call is correctly executed.
		/// </summary>
		public virtual void ShowWindow() {
			// While a tutorial runs, only a button the tutorial has flagged as active responds.
			if(TutorialManager.I && !TutorialActive) {
				return;
			}

			MenuWindow[] windows = FindObjectsOfType< MenuWindow >();
			foreach ( MenuWindow window in windows ) {
				window.gameObject.SetActive( false );
			}

			// Each pass deactivates whatever build window is still found, so the loop runs once
			// per build window that existed at the start.
			BuildWindow[] buildWindows = FindObjectsOfType< BuildWindow >();
			foreach ( BuildWindow window in buildWindows ) {
				FindObjectOfType< BuildWindow >().gameObject.SetActive( false );
			}
			BuildingMenuWindows.I.CloseMenuWindows();

			if ( m_window != null ) { m_window.SetActive( true ); }
			// The flag is cleared after advancing the dialog, so a second tap does not advance it
			// again.
			if(TutorialActive) {
				Shared.Tutorial.Tutorial.I.DialogAction();
				TutorialActive = false;
			}
			InvertColors();
		}
	}
}
