/*
 * Holds one workshop entry's car data and picture; assigning CarData immediately rewrites the star
 * text from the new car.
 */
using Shared.Cars;
using Shared.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Base.UI.CarList
{
	public class WorkshopCar : MonoBehaviour
	{
		[SerializeField]
		private Image m_image;

		[SerializeField]
		private TextMeshProUGUI m_stars;

		private Shared.Cars.Car m_car;

		public Shared.Cars.Car CarData
		{
			get
			{
				return m_car;
			}
			set
			{
				m_car = value;
				TextUtils.SetStarsText(m_stars, m_car, false);
			}
		}

		public void SetSprite(Sprite sprite)
		{
			m_image.sprite = sprite;
		}
	}
}
