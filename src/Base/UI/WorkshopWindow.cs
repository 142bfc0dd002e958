/*
 * Builds the workshop menu window. Awake creates the car list once, sizes it below the overlay's
 * button bar, fills it with the player's cars and makes a tap open the info panel for that car.
 * OnEnable reloads the cars and hides the panel, so each visit starts on the list.
 */
using Base.UI.CarList;
using Server;
using Shared.Cars;
using Shared.Localization;
using Shared.Logic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using Car = Base.UI.CarList.Car;

namespace Base.UI
{
	public class WorkshopWindow : MenuWindow
	{
		public static WorkshopWindow I;
		
		[SerializeField]
		private CarList.CarList m_carListPrefab;

		[SerializeField]
		private int m_carListTopMargin;
		
		[SerializeField]
		private GameObject m_hideButtonPrefab;

		[SerializeField]
		private TextMeshProUGUI m_headerText;
		
		[SerializeField]
		private TextMeshProUGUI m_upgradeText;

		[SerializeField]
		private WorkshopCarInfoPanel m_workshopCarInfoPanel;
		
		private CarList.CarList m_carList;

		protected override void Awake()
		{
			I = this;
			m_headerText.text = Localizations.I.Translate("WORKSHOP_HEADER").ToUpper();
			m_upgradeText.text = Localizations.I.Translate("WORKSHOP_CHOOSE_CAR");
			
			m_carList = Instantiate(m_carListPrefab, transform);
			RectTransform carlistTransform = (RectTransform)m_carList.transform;

			float buttonBarHeight = OverlayCanvas.ScaledButtonBarHeight;
			float totalTopMargin = m_carListTopMargin + buttonBarHeight;
			
			// For example, a margin of 20 and a bar height of 100 shrink the list's height by 120
			// and shift it up by 40.
			Vector2 carlistOffset = new Vector2(0, (buttonBarHeight - m_carListTopMargin) / 2f);
			
			carlistTransform.sizeDelta = new Vector2(0f, -(totalTopMargin));
			carlistTransform.anchoredPosition = carlistOffset;
			
			m_carList.WorkshopCars = Player.Cars;
			m_carList.CarTapAction = ShowCarInfo;
			// Moves the info panel after the newly created list among its siblings, so the panel
			// draws on top of it.
			m_workshopCarInfoPanel.transform.SetAsLastSibling();
		}

		private void OnEnable()
		{
			m_carList.WorkshopCars = Player.Cars;
			m_workshopCarInfoPanel.gameObject.SetActive(false);
		}
		
		public void ShowCarInfo(Car car)
		{
			m_workshopCarInfoPanel.ShowCarInfo(car.CarData);
		}
	}
}
