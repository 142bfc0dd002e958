using System;
using Shared.Localization;
using UnityEngine;
using TMPro;

namespace Base.UI
{
	/// <summary>
	/// Context menu placed under a building. The static Opened and Closed events are raised when
	/// the menu object is enabled or disabled.
	/// </summary>
	public class BuildingMenu : MonoBehaviour
	{
		[SerializeField]
		protected TextMeshProUGUI m_buildingInfoText;

		public Transform UpgradeButton;

		protected Buildings.Building m_building;

		public static event Action<BuildingMenu> Opened;
		public static event Action<BuildingMenu> Closed;

		private void Awake()
		{
			// Finds the building on a parent object. If none is found, SetBuildingInfoText leaves
			// the label unchanged.
			m_building = GetComponentInParent<Buildings.Building>();

			SetBuildingInfoText();
		}
		
		private void OnEnable()
		{
			if (Opened == null)
			{
				return;
			}
			
			Opened.Invoke(this);
		}
		
		private void OnDisable()
		{
			if (Closed == null)
			{
				return;
			}
			
			Closed.Invoke(this);
		}
		
		private void OnDestroy()
		{
			// Clears the static events for every menu, not just this one, so other handlers stop
			// as soon as any menu is destroyed.
			RemoveEventHandlers();
		}

		public void Info()
		{
			m_building.ShowInfo();
		}

		public void Upgrade()
		{
			m_building.ShowUpgrade();
		}

		public void SetBuildingInfoText()
		{
			if (m_building != null)
			{
				var infoText = BuildingTexts.GetInfoText(m_building);
				
				m_buildingInfoText.text = infoText.HeaderString + "\n" + infoText.LevelString;
			}
		}

		public static void RemoveEventHandlers()
		{
			Opened = null;
			Closed = null;
		}
	}
}
