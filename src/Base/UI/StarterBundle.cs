/*
 * Shows the starter bundle, a limited-time purchase item. Each time it is enabled, it localizes
 * its texts and then does one of two things: if the player has already used the offer, it shows
 * the used state; otherwise it counts down from the player's registration time plus a duration
 * read from title data. When the countdown reaches zero, an overlay appears and the buy button is
 * disabled.
 */
using System.Collections;
using Base.UI.Dialogs;
using Shared.IAP;
using Shared.Localization;
using Shared.Logic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Base.UI;

public class StarterBundle : IAPItem
{
	[SerializeField]
	private TextMeshProUGUI m_limitedTimeOfferText;

	[SerializeField]
	private TextMeshProUGUI m_countdown;

	[SerializeField]
	private TextMeshProUGUI m_headerText;

	[SerializeField]
	private GameObject m_offerUnavailable;

	[SerializeField]
	private Button m_buyButton;

	private void OnEnable()
	{
		((TMP_Text)m_limitedTimeOfferText).text = Localizations.I.Translate("SHOP_LIMITED_TIME_OFFER");
		((TMP_Text)m_headerText).text = Localizations.I.Translate("SHOP_STARTER_BUNDLE").ToUpper();
		((TMP_Text)m_countdown).text = "-";
		// Unity stops coroutines when the object is disabled, so the countdown is restarted on
		// every enable.
		if (!Player.UsedOffers.HasFlag(Offer.StarterBundle))
		{
			StartCoroutine(ICountdown());
		}
		else
		{
			ShowOfferUsed();
		}
	}

	public override void Buy()
	{
		// The purchase goes ahead only while the player holds fewer than four lootboxes.
		if (Player.Lootboxes.Count < 4)
		{
			base.Buy();
		}
		else
		{
			MessageBox.Show("MESSAGE_MAX_LOOTBOXES");
		}
	}

	public void ShowOfferUsed()
	{
		m_offerUnavailable.SetActive(true);
		TextMeshProUGUI componentInChildren = m_offerUnavailable.GetComponentInChildren<TextMeshProUGUI>();
		((TMP_Text)componentInChildren).text = Localizations.I.Translate("SHOP_MAX_NUMBER_BOUGHT");
		((Selectable)m_buyButton).interactable = false;
	}

	private IEnumerator ICountdown()
	{
		int offerDuration = TitleData.Get<int>("Shop", "Starter bundle offer duration");
		// The duration is taken as seconds after registration.
		System.DateTime offerEnd = Player.Registered.AddSeconds(offerDuration);
		while (true)
		{
			System.TimeSpan remainingTime = offerEnd - ServerTime.Now;
			// An offer that has already passed is clamped to zero, so the label shows "0:00:00"
			// instead of negative values.
			if (remainingTime.Ticks <= 0)
			{
				remainingTime = System.TimeSpan.Zero;
			}
			((TMP_Text)m_countdown).text = $"{Mathf.FloorToInt((float)remainingTime.TotalHours):d}:{remainingTime.Minutes:d2}:{remainingTime.Seconds:d2}";
			// The zero time is drawn once before the loop ends and the expired state is shown.
			if (remainingTime.Ticks <= 0)
			{
				break;
			}
			yield return (object)new WaitForSeconds(1f);
		}
		ShowOfferExpired();
	}

	private void ShowOfferExpired()
	{
		m_offerUnavailable.SetActive(true);
		TextMeshProUGUI componentInChildren = m_offerUnavailable.GetComponentInChildren<TextMeshProUGUI>();
		((TMP_Text)componentInChildren).text = Localizations.I.Translate("SHOP_OFFER_EXPIRED");
		((Selectable)m_buyButton).interactable = false;
	}
}
