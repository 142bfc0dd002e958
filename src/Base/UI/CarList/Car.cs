/*
 * Drives one car card in a car list. Assigning CarData fills in the card's stars, rarity letter,
 * name and defending marker, and in a pre-race list it greys the card out when the car can't be
 * raced. A tap is passed to TapAction. MakeDefending stores the car as the player's defending car,
 * posts it to the server, tells the owning CarList and raises MadeDefending once. ShowDurability
 * shows a durability counter that a coroutine refreshes every second, and HideDurability stops
 * that coroutine. CarList must be set before MakeDefending is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Server;
using Shared.Cars;
using Shared.Localization;
using Shared.Loot;
using Shared.Logic;
using Shared.UI;
using Shared.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Time = UnityEngine.Time;

namespace Base.UI.CarList
{
	public class Car : MonoBehaviour
	{
		/// <summary>
		/// Every handler of this event is dropped right after MakeDefending raises it, so each
		/// subscription fires at most once.
		/// </summary>
		public event Action MadeDefending;
		public event Action NoLongerUsable;
		
		public Action<Car> TapAction;

		[NonSerialized]
		public CarList CarList;
		
		[SerializeField]
		private bool m_preRaceCar;
		
		[SerializeField]
		private float m_evolveAnimationLength;
	
		[SerializeField]
		private Image m_image;
		
		[SerializeField]
		private List<Graphic> m_durabilitySegments;
		
		[SerializeField]
		private Color m_remainingDurabilityColor;
		
		[SerializeField]
		private Color m_lostDurabilityColor;

		[SerializeField]
		private TextMeshProUGUI m_stars;

		[SerializeField]
		private Image m_selectedImage;

		[SerializeField]
		private Image m_backgroundImage;
		
		[SerializeField]
		private Image m_bordersImage;
		
		[SerializeField]
		private GameObject m_deactiveImage;
		
		[SerializeField]
		private TextMeshProUGUI m_durabilityText;
		
		[SerializeField]
		private GameObject m_durabilityImage;
		
		[SerializeField]
		private TextMeshProUGUI m_nameText;

		[SerializeField]
		private TextMeshProUGUI m_rarityText;

		[SerializeField]
		private Image m_rarityBackground;

		[SerializeField]
		private Image m_defendingImage;
		
		[SerializeField]
		private Color m_notDefendingColor;

		[SerializeField]
		private CarRarityColors m_carRarityColors;
		
		private Shared.Cars.Car m_car;
		
		public bool IsUsable
		{
			// A car with zero durability is never usable. A car booked for the active mission
			// stays usable only until that mission's start time (on the server's clock, as the
			// mission window counts it; it was compared with the local DateTime.Now).
			get { return m_car.GetDurability() != 0 && (!WillBeUsedInMission || Missions.ActiveMission.Value.StartTime > ServerTime.Now); }
		}

		/// <summary>
		/// With no active mission the left side is null, so the result is false for any car with a
		/// non-null ID.
		/// </summary>
		private bool WillBeUsedInMission
		{
			get
			{
				return Missions.ActiveMission?.Car.Value._id == m_car.ID;
			}
		}

		/// <summary>
		/// The button is searched for up the parent chain of the defending image on every access,
		/// not cached.
		/// </summary>
		public Button DefendingButton
		{
			get { return m_defendingImage.GetComponentInParent<Button>(); }
		}

		public bool CanMakeDefending
		{
			set { DefendingButton.interactable = value; }
		}
		
		public Shared.Cars.Car CarData
		{
			get
			{
				return m_car;
			}
			set
			{
				m_car = value;
				ShowCar();
			}
		}

		/// <summary>
		/// Clears both events so this component no longer holds its subscribers' handler delegates.
		/// </summary>
		private void OnDestroy()
		{
			MadeDefending = null;
			NoLongerUsable = null;
		}
		
		

		public void AdjustSize(Vector2 backgroundSize, Vector2 imageSize)
		{
			RectTransform rectTransform = (RectTransform)transform;
			rectTransform.sizeDelta = backgroundSize;
			
			RectTransform imageTransform = (RectTransform)m_image.transform;
			imageTransform.sizeDelta = imageSize;
		}
		
		public void SetSprite(Sprite sprite)
		{
			m_image.sprite = sprite;
		}
		
		public void  SetDefending(bool defending)
		{
			m_defendingImage.color = (defending ? Color.white : m_notDefendingColor);
		}

		public void Activate()
		{
			m_deactiveImage.SetActive(false);
			GetComponent<Button>().interactable = true;
		}

		/// <summary>
		/// ShowCar also schedules this method with Invoke by its name string, so renaming it
		/// silently breaks that scheduled call.
		/// </summary>
		public void Deactivate()
		{
			m_deactiveImage.SetActive(true);
			GetComponent<Button>().interactable = false;
			NoLongerUsable?.Invoke();
		}

		public void SetColors()
		{
			// The Rarity enum value is used as the list index, so BackgroundAndBorderColors needs
			// an entry for every rarity value.
			int index = (int) m_car.Rarity;
			m_backgroundImage.color = m_carRarityColors.BackgroundAndBorderColors[index].BackgroundColor;
			m_bordersImage.color = m_carRarityColors.BackgroundAndBorderColors[index].BorderColor;
		}
		
		public void ShowDurability()
		{
			m_durabilityImage.SetActive(true);
			m_durabilityText.gameObject.SetActive(true);
			// Writes the text now, because the coroutine's first refresh comes only after one
			// second.
			UpdateDurability(m_car.GetDurability());
			
			StartCoroutine(IUpdateDurability());
		}
		
		public bool Selected
		{
			set { m_selectedImage.enabled = value; }
		}

		public void OnTap()
		{
			TapAction?.Invoke(this);
		}
		
		/// <summary>
		/// Local state is set first. The server post runs as a coroutine and is not waited on
		/// before the list and the listeners are updated.
		/// </summary>
		public void MakeDefending()
		{
			Player.DefendingCar = CarData;
			StartCoroutine(ISendDefendingCarToServer());
			CarList.SetDefendingCar(this);
			MadeDefending?.Invoke();
			MadeDefending = null;
			Shared.Analytics.Analytics.DefendingCarChanged();
		}

		/// <summary>
		/// When rarity changed, the background fades to white over half of m_evolveAnimationLength.
		/// Stars and rarity letter are swapped while it is white, then it fades to the new rarity
		/// colour over the other half. For example, a length of 1 gives two fades of 0.5 s.
		/// Otherwise only the stars update, at once.
		/// </summary>
		public IEnumerator IShowUpgrade(Rarity originalRarity, int originalStars)
		{
			if (m_car.Rarity != originalRarity)
			{
				LeanTween.value(gameObject, (Color color) => m_rarityBackground.color = color, m_rarityBackground.color, Color.white, m_evolveAnimationLength / 2f);
				yield return new WaitForSeconds(m_evolveAnimationLength / 2f);
				
				TextUtils.SetStarsText(m_stars, m_car, false);
				m_rarityText.text = TextUtils.RarityLetters[(int)m_car.Rarity];
				
				LeanTween.value(gameObject, (Color color) => m_rarityBackground.color = color, Color.white, TextUtils.RarityColors[(int)m_car.Rarity], m_evolveAnimationLength / 2f);
				yield return new WaitForSeconds(m_evolveAnimationLength / 2f);
			}
			else
			{
				TextUtils.SetStarsText(m_stars, m_car, false);
			}
		}
		
		private void ShowCar()
		{
			TextUtils.SetStarsText(m_stars, m_car, false);
			TextUtils.SetRarityLetterText(m_rarityText, m_rarityBackground, m_car.Rarity);
			
			m_nameText.text = m_car.Model.Name;

			// Lights the defending icon only when this car is the player's current defending car.
			SetDefending(m_car == Player.DefendingCar);

			if (m_preRaceCar)
			{
				if (!IsUsable)
				{
					Deactivate();
				}
				else if (WillBeUsedInMission)
				{
					// Greys the card out when the mission starts: for example, 90 seconds until
					// the start deactivates it 90 seconds from now.
					Invoke("Deactivate", (float)Missions.TimeUntilMissionStarts.Value.TotalSeconds);
				}
			}
		}
		
		/// <summary>
		/// At full durability this shows "max/max". Otherwise it shows the current value, the
		/// maximum and the short repair time to the next segment, e.g. "3/5 (…)" when the maximum
		/// is 5.
		/// </summary>
		private void UpdateDurability(int durability)
		{
			int maxDurability = Shared.Cars.Car.MaxDurability;
			if (durability == maxDurability)
			{
				m_durabilityText.text = string.Format("{0}/{0}", maxDurability);
			}
			else
			{
				m_durabilityText.text = string.Format("{0}/{1} ({2})", durability, maxDurability,
					Shared.Utilities.TimeUtils.TimeSpanToShortString(TimeSpan.FromSeconds(m_car.RepairTimeToNextSegment())));
			}
		}

		/// <summary>
		/// Polls once per second until the cached value reaches the maximum, writing the text on
		/// the last tick as well. Any change to a value above zero re-enables the card.
		/// </summary>
		private IEnumerator IUpdateDurability()
		{
			int durability = m_car.GetDurability();
			while (durability < Shared.Cars.Car.MaxDurability)
			{
				yield return new WaitForSeconds(1f);
				if (durability != m_car.GetDurability())
				{
					durability = m_car.GetDurability();
					if (durability > 0)
					{
						Activate();
					}
				}
				
				UpdateDurability(durability);
			}
		}
		

		/// <summary>
		/// Posts this car's ID to "cars/set-active" and disposes the request once it finishes,
		/// without reading the response.
		/// </summary>
		private IEnumerator ISendDefendingCarToServer()
		{
			var request = Server.Server.Post("cars/set-active", new Communication.Structs.Body<string>(CarData.ID));
			yield return request.SendWebRequest();
			
			Server.Server.DisposeRequest(request);
		}
		
		public void HideDurability()
		{
			m_durabilityImage.SetActive(false);
			m_durabilityText.gameObject.SetActive(false);
			m_deactiveImage.SetActive(false);
			// This also stops a defending-car request still in flight, but not the Deactivate call
			// scheduled with Invoke in ShowCar.
			StopAllCoroutines();
		}

	}
}
