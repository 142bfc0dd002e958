/*
 * Rebuilds the warehouse screen each time it is enabled. It lays out a 2×2 grid of four slots: one
 * Box per player lootbox, each wired to the shared reward window, and an empty-slot prefab in
 * every remaining place. Slots from earlier openings are tracked in m_boxes and destroyed first,
 * so they never pile up.
 */
using System.Collections.Generic;
using Shared.Loot;
using Shared.Logic;
using Shared.Localization;
using TMPro;
using UnityEngine;

namespace Base.UI
{
	public class WarehouseWindow : MenuWindow
	{
		[SerializeField]
		private Box m_lootboxPrefab;

		[SerializeField]
		private GameObject m_emptySlotPrefab;

		[SerializeField]
		private Rect m_lootboxPositions;

		[SerializeField]
		private LootboxCurrencyGain m_rewardWindow;

		[SerializeField]
		private TextMeshProUGUI m_headerText;
		
		private const int MAX_BOXES = 4;

		private List<GameObject> m_boxes = new List<GameObject>();
		
		private void OnEnable()
		{
			m_headerText.text = Localizations.I.Translate("WAREHOUSE_HEADER").ToUpper();
			Clear();
			
			IList<Vector2> lootboxPositions = GetLootboxPositions();
			// Only the first four lootboxes in list order are shown; any further ones get no slot.
			for (int i = 0; i < MAX_BOXES; i++)
			{
				RectTransform boxTransform;
				if (i < Player.Lootboxes.Count) // Box
				{
					Box box = Instantiate(m_lootboxPrefab, transform);
					box.Lootbox = Player.Lootboxes[i];
					box.OpeningScreen = m_rewardWindow;
					boxTransform = (RectTransform)box.transform;
				}
				else // Empty slot
				{
					GameObject emptySlot = Instantiate(m_emptySlotPrefab, transform);
					boxTransform = (RectTransform)emptySlot.transform;
				}
				
				boxTransform.anchoredPosition = lootboxPositions[i];
				
				m_boxes.Add(boxTransform.gameObject);
			}
		}
		
		/// <summary>
		/// Returns the rectangle's corners as top-left, top-right, bottom-left and bottom-right,
		/// matching slot indices 0 to 3.
		/// </summary>
		private IList<Vector2> GetLootboxPositions()
		{
			return new List<Vector2>(MAX_BOXES)
			{
				new Vector2(m_lootboxPositions.xMin, m_lootboxPositions.yMax),
				new Vector2(m_lootboxPositions.xMax, m_lootboxPositions.yMax),
				
				new Vector2(m_lootboxPositions.xMin, m_lootboxPositions.yMin),
				new Vector2(m_lootboxPositions.xMax, m_lootboxPositions.yMin)
			};
	
		}
		private void Clear()
		{
			foreach (GameObject box in m_boxes)
			{
				Destroy(box);
			}
			
			m_boxes.Clear();
		}

	}
}
