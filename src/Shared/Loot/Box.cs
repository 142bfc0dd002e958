using Base.Data;
using Base.UI;
using Shared.Localization;
using Shared.Logic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Shared.Loot
{
    /// <summary>
    /// One unopened lootbox in the warehouse. A tap opens it: the box leaves the player's
    /// inventory and the opening screen shows what was inside.
    /// </summary>
    public class Box : MonoBehaviour, IPointerClickHandler
    {
        [System.NonSerialized] public Logic.Lootbox Lootbox;
        [System.NonSerialized] public LootboxCurrencyGain OpeningScreen;

        [SerializeField] private Image m_image;
        [SerializeField] private TextMeshProUGUI m_nameText;
        [SerializeField] private LootboxSprites m_lootboxSprites;

        private void Start()
        {
            m_image.sprite = m_lootboxSprites.Get(Lootbox.Type);
            m_nameText.text = Localizations.I.Translate($"LOOTBOX_NAME_{LootboxTypes.GetIndex(Lootbox.Type)}");
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            Open();
        }

        public void Open()
        {
            // One box opens at a time.
            if (OpeningScreen.gameObject.activeSelf)
            {
                return;
            }

            Player.Lootboxes.Remove(Lootbox);

            OpeningScreen.Box = Lootbox;
            OpeningScreen.gameObject.SetActive(true);

            // The slot stays empty until the warehouse is opened again.
            gameObject.SetActive(false);
        }
    }
}
