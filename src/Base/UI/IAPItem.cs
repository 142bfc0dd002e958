/*
 * Shows an in-app purchase item's size with a diamond glyph and its price, and hands the stored
 * item to the nearest parent IAPShop when bought.
 */
using TMPro;
using UnityEngine;

namespace Base.UI;

public class IAPItem : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI m_sizeLabel;

	[SerializeField]
	private TextMeshProUGUI m_priceLabel;

	private Shared.IAP.Item m_item;

	public Shared.IAP.Item Item
	{
		get
		{
			return m_item;
		}
		set
		{
			// The size text puts the diamond on its own line at full size, so the labels are
			// refreshed before the item is stored.
			m_sizeLabel.text = $"{value.Size} {"\n <size=100%>" + Shared.Utilities.TextUtils.Diamond}";
			m_priceLabel.text = value.PriceString;
			m_item = value;
		}
	}

	public virtual void Buy()
	{
		((Component)this).GetComponentInParent<IAPShop>().Buy(Item);
	}
}
