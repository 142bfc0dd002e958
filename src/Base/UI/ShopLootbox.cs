/*
 * Shows one lootbox type as a shop entry with its localized name, diamond price and sprite, and
 * delegates buying to the parent IAPShop's coroutine.
 */
using System;
using Base.Communication.Structs;
using Base.Data;
using Shared.Localization;
using Shared.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Base.UI;

public class ShopLootbox : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI m_nameLabel;

	[SerializeField]
	private TextMeshProUGUI m_priceLabel;

	[SerializeField]
	private Image m_image;

	[SerializeField]
	private LootboxSprites m_lootboxSprites;

	private LootboxType m_type;

	public LootboxType Type
	{
		get
		{
			return m_type;
		}
		set
		{
			int index = LootboxTypes.GetIndex(value);
			// The key comes from the type's index, so index 2 gives "LOOTBOX_NAME_2".
			string key = $"LOOTBOX_NAME_{index}";
			m_nameLabel.text = Localizations.I.Translate(key);
			m_priceLabel.text = $"{value.PurchasePrice} {TextUtils.Diamond}";
			m_image.sprite = m_lootboxSprites.Get(value);
			m_type = value;
		}
	}

	public void Buy()
	{
		IAPShop componentInParent = ((Component)this).GetComponentInParent<IAPShop>();
		// The coroutine runs on the shop component, so it belongs to the shop rather than to this
		// entry.
		componentInParent.StartCoroutine(componentInParent.IBuyLootbox(Type));
	}
}
