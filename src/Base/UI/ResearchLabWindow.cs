namespace Base.UI
{
	using Base.Buildings;
	using Shared.Localization;
	using TMPro;
	using UnityEngine;

	public class ResearchLabWindow : MenuWindow
	{
		[SerializeField]
		private TextMeshProUGUI m_headerText = default;

		[SerializeField]
		private TextMeshProUGUI m_upgradeChanceText = default;

		/// <summary>
		/// Subscribes before the first fill so later lab level changes refresh the texts; OnDisable
		/// removes the handler, so reopening never stacks duplicates.
		/// </summary>
		private void OnEnable()
		{
			ResearchLab.I.OnLevelChanged += SetTexts;
			SetTexts();
		}

		private void OnDisable()
		{
			ResearchLab.I.OnLevelChanged -= SetTexts;
		}

		private void SetTexts()
		{
			m_headerText.text = Localizations.I.Translate("RESEARCH_LAB_HEADER");
			// The current loot upgrade chance is passed as an argument to the translated string.
			m_upgradeChanceText.text = Localizations.I.Translate("RESEARCH_LAB_LOOT_UPGRADE_CHANCE", ResearchLab.I.LootUpgradeChance);
		}

		public void Close()
		{
			// Deactivating runs OnDisable, which unsubscribes from level changes.
			gameObject.SetActive(false);
		}
	}
}
