/*
 * Runs the visible countdown for one car's star upgrade. Initialize starts a once-per-second
 * coroutine that updates the remaining time and the rush price, and raises OnRushCostChanged when
 * the price changes. The upgrade ends when the timer reaches zero, when the server accepts a rush
 * that spends diamonds, or on a cancel request. All three paths end in FinishUpgrade, which hides
 * this object and notifies the workshop.
 */
using Shared.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Base.UI
{
	public class CarUpgradeCountdown : BuildingCountdown
	{
		public delegate void RushCostChanged();

		[SerializeField]
		private TextMeshProUGUI m_upgradeTimeText;

		[SerializeField]
		private TextMeshProUGUI m_rushText;

		[SerializeField]
		private TextMeshProUGUI m_rushCostText;

		[SerializeField]
		private Button m_rushButton;

		[SerializeField]
		private Button m_cancelButton;

		public static CarUpgradeCountdown I;

		private int m_rushCost;

		private Shared.Cars.Car m_car;

		private TimeSpan m_remainingTime;

		public event RushCostChanged OnRushCostChanged;

		private void Awake()
		{
			// The static instance is whichever countdown awakened last.
			I = this;
		}

		public int RushCost => m_rushCost;

		public void Initialize(TimeSpan time, Shared.Cars.Car car)
		{
			m_car = car;
			// Listeners are cleared first so repeated initialization does not stack handlers.
			m_cancelButton.onClick.RemoveAllListeners();
			m_cancelButton.onClick.AddListener(Cancel);
			m_rushButton.onClick.RemoveAllListeners();
			m_rushButton.onClick.AddListener(RushUpgrade);
			// The object must be active before StartCoroutine, since Unity will not start a
			// coroutine on an inactive object.
			base.gameObject.SetActive(true);
			m_remainingTime = time;
			m_rushText.text = Shared.Localization.Localizations.I.Translate("BUILD_RUSH_TEXT").ToUpper();
			StartCoroutine(ICountdown());
		}

		public void RushUpgrade()
		{
			StartCoroutine(IRushUpgrade());
		}

		private IEnumerator IRushUpgrade()
		{
			if (!Shared.Logic.Currencies.I.Diamonds.HasEnough(m_rushCost))
			{
				NotEnoughDiamondsWindow.Show();
				yield break;
			}
			// The cost sent is the one charged, whatever a countdown tick sets meanwhile.
			int rushCost = m_rushCost;
			UnityWebRequest request = Server.Server.Post("cars/rush-upgrade", new
			{
				CarID = m_car.ID,
				Diamonds = rushCost
			});
			yield return request.SendWebRequest();
			// Balance is deducted and the upgrade finished once the server has accepted the rush.
			if (!Server.Server.DisposeRequest(request)) yield break;
			Shared.Logic.Currencies.I.Diamonds.ChangeBalance(-rushCost);
			FinishUpgrade(upgrade: true);
		}

		private IEnumerator ICountdown()
		{
			TimeSpan oneSecond = new TimeSpan(0, 0, 1);
			// The price is set before the first tick so RushCost is valid at once.
			m_rushCost = MathUtils.RushCost((int)m_remainingTime.TotalSeconds);
			m_rushCostText.text = TextUtils.Diamond + m_rushCost;
			// Fractional time is truncated for pricing; 2.5 s ticks at 2.5, 1.5 and 0.5 before the
			// loop exits.
			while (m_remainingTime.TotalSeconds > 0.0)
			{
				m_upgradeTimeText.text = TimeUtils.TimeSpanToString(m_remainingTime);
				int newRushCost = MathUtils.RushCost((int)m_remainingTime.TotalSeconds);
				if (newRushCost != m_rushCost)
				{
					m_rushCost = newRushCost;
					m_rushCostText.text = TextUtils.Diamond + m_rushCost;
					this.OnRushCostChanged?.Invoke();
				}
				yield return new WaitForSeconds(1f);
				m_remainingTime = m_remainingTime.Subtract(oneSecond);
			}
			// Reaching zero completes the upgrade and adds a star.
			FinishUpgrade();
		}

		public void SwitchMenu()
		{
			m_cancelButton.gameObject.SetActive(!m_cancelButton.gameObject.activeSelf);
			m_rushButton.gameObject.SetActive(!m_rushButton.gameObject.activeSelf);
			Base.Buildings.Building.Deselect();
			// Every other countdown's menu is closed while this one toggles.
			foreach (BuildingCountdown buildingCountdown in UnityEngine.Object.FindObjectsOfType<BuildingCountdown>())
			{
				if (!(buildingCountdown == this))
				{
					buildingCountdown.CloseMenu();
				}
			}
		}

		public override void CloseMenu()
		{
			m_cancelButton.gameObject.SetActive(value: false);
			m_rushButton.gameObject.SetActive(value: false);
		}

		public void FinishUpgrade(bool upgrade = true)
		{
			if (upgrade)
			{
				// Only a completed upgrade adds a star and clears the finish time; cancel passes
				// false.
				m_car.Stars++;
				m_car.UpgradeFinishTime = null;
			}
			m_cancelButton.gameObject.SetActive(value: false);
			m_rushButton.gameObject.SetActive(value: false);
			// Deactivating the object also stops its running coroutines, including the countdown.
			base.gameObject.SetActive(value: false);
			Base.Buildings.Workshop.I.FinishCarUpgrade();
		}

		public void Cancel()
		{
			StartCoroutine(ICancel());
		}

		private IEnumerator ICancel()
		{
			UnityWebRequest request = Server.Server.Post("cars/cancel-upgrade", new
			{
				CarID = m_car.ID
			});
			yield return request.SendWebRequest();
			Server.Server.DisposeRequest(request);
			// Ends the countdown without adding a star, whatever the server's reply.
			FinishUpgrade(upgrade: false);
		}
	}
}
