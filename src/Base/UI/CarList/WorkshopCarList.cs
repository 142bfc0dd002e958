/*
 * Lays out workshop car tiles in a fixed three-column grid under a content rect. Assigning Cars
 * destroys the old tiles and places one tile per eligible car, packing them into consecutive
 * slots. It then sizes the content to the rows used. Tiles use the serialized size directly, with
 * no top or bottom offset, and get no durability or usability hooks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Base.UI.CarList
{
	public class WorkshopCarList : MonoBehaviour
	{
		[SerializeField]
		private RectTransform m_content;

		[SerializeField]
		private Vector2 m_carSize;

		[SerializeField]
		private Vector2 m_carDistance;

		[SerializeField]
		private Car m_carPrefab;

		[SerializeField]
		private Shared.Cars.CarSprites m_carSprites;

		[SerializeField]
		private Shared.Cars.CarRarityColors m_carRarityColors;

		[NonSerialized]
		public Action<Car> CarTapAction;

		private List<GameObject> m_carObjects = new List<GameObject>();

		private IList<Shared.Cars.Car> m_cars;

		public IList<Shared.Cars.Car> Cars
		{
			get
			{
				return m_cars;
			}
			set
			{
				m_cars = value;
				// Set CarTapAction before this, because each tile copies it when placed.
				CreateCarList();
			}
		}

		public IEnumerable<Car> CarElements
		{
			get
			{
				List<Car> cars = new List<Car>();
				foreach (Transform child in m_content)
				{
					Car car = child.GetComponent<Car>();
					if (car != null)
					{
						cars.Add(car);
					}
				}
				return cars;
			}
		}

		private static Shared.Utilities.Point GetPosition(int index)
		{
			// Index 4 lands in column 1, row 1.
			return new Shared.Utilities.Point
			{
				X = index % 3,
				Y = index / 3
			};
		}

		private static float OffsetFromSizeAndDistance(float size, float distance, int index)
		{
			return index * size + (index + 1) * distance;
		}

		private void PlaceSlot(RectTransform slot, int index)
		{
			Shared.Utilities.Point position = GetPosition(index);
			slot.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, OffsetFromSizeAndDistance(m_carSize.y, m_carDistance.y, position.Y), m_carSize.y);
			// The left inset is the column times the width plus one gap per column up to and
			// including it: column 2, width 200 and gap 10 give 430.
			slot.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, OffsetFromSizeAndDistance(m_carSize.x, m_carDistance.x, position.X), m_carSize.x);
		}

		private void PlaceCar(int index, Shared.Cars.Car carData)
		{
			Car car = GameObject.Instantiate(m_carPrefab, m_content);
			RectTransform slot = (RectTransform)car.transform;
			PlaceSlot(slot, index);
			m_carObjects.Add(car.gameObject);
			car.CarData = carData;
			car.TapAction = CarTapAction;
			car.SetSprite(m_carSprites.GetSpriteByName(carData.Model.Name));
		}

		/// <summary>
		/// Unlike CarList, this keeps the given order and sizes the content by the placed count
		/// placedCount; e.g. 4 eligible cars give 2 rows.
		/// </summary>
		private void CreateCarList()
		{
			ClearCarList();
			int placedCount = 0;
			for (int i = 0; i < m_cars.Count; i++)
			{
				if (m_cars[i].Stars <= 4 && (int)m_cars[i].Rarity < Buildings.Workshop.I.Level)
				{
					PlaceCar(placedCount, m_cars[i]);
					placedCount++;
				}
			}
			float y = Mathf.Ceil(placedCount / 3f) * (m_carSize.y + m_carDistance.y);
			m_content.sizeDelta = new Vector2(0f, y);
		}

		private void ClearCarList()
		{
			foreach (GameObject carObject in m_carObjects)
			{
				// Destroy defers removal to the end of the frame, so the old tiles stay children
				// of m_content until then.
				UnityEngine.Object.Destroy(carObject);
			}
			m_carObjects.Clear();
		}
	}
}
