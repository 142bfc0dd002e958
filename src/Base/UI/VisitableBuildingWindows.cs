/*
 * Opens the workshop or research lab window by activating its GameObject. Awake stores the
 * instance in the static I, so other code can reach it without holding a reference.
 */
using UnityEngine;

namespace Base.UI
{
	public class VisitableBuildingWindows : MonoBehaviour
	{
		public static VisitableBuildingWindows I;

		[SerializeField]
		private WorkshopWindow m_workshopWindow;

		[SerializeField]
		private ResearchLabWindow m_researchLabWindow;

		private void Awake()
		{
			I = this;
		}

		public void ShowWorkshopWindow()
		{
			m_workshopWindow.gameObject.SetActive(true);
		}

		public void ShowResearchLabWindow()
		{
			m_researchLabWindow.gameObject.SetActive(true);
		}

		public void CloseWindows()
		{
		}

	}
}
