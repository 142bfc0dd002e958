/*
 * Builds a scrolling grid of car tiles under a content rect. Assigning Cars or WorkshopCars
 * destroys the previous tiles, sorts the data by power rating descending and instantiates one
 * prefab per slot, placing each by row and column. Tile width comes from the canvas width, and
 * tile height from serialized settings. ShowEmptySlots, Capacity and CarTapAction are read while
 * tiles are built, so set them before assigning a list. CarElements, EmptySlots and
 * GetFirstDurableCar scan the content's children in build order.
 */
using Shared;
using Shared.Cars;
using Shared.Tutorial;
using Shared.UI;
using Shared.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Base.UI.CarList
{
	public class CarList : MonoBehaviour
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
		private GameObject m_emptySlotPrefab;

		[SerializeField]
		private CarSprites m_carSprites;

		[SerializeField]
		private CarRarityColors m_carRarityColors;

		[SerializeField]
		private int m_carsPerRow;

		[SerializeField]
		private float m_topOffset;

		[SerializeField]
		private float m_bottomOffset;

		[NonSerialized]
		public bool ShowEmptySlots;

		[NonSerialized]
		public int Capacity;

		[NonSerialized]
		public Action<Car> CarTapAction;

		[NonSerialized]
		public Action CarNoLongerUsable;

		private List<GameObject> m_carObjects = new List<GameObject>();

		private IList<Shared.Cars.Car> m_cars;

		private float CarSizeX
		{
			get
			{
				// Width comes from the first CanvasScaler's rect, with a gap before, between and
				// after the cars. For example, width 1080, gap 20 and 3 per row give (1080 - 80) /
				// 3 = 333.3.
				RectTransform rectTransform = (RectTransform)FindObjectOfType<CanvasScaler>().transform;
				return (rectTransform.rect.width - m_carDistance.x * (m_carsPerRow + 1)) / m_carsPerRow;
			}
		}

		public IList<Shared.Cars.Car> Cars
		{
			get
			{
				return m_cars;
			}
			set
			{
				m_cars = value;
				// CreateCarList replaces m_cars with a sorted copy, so the getter returns the
				// sorted list rather than the one assigned.
				CreateCarList(value);
			}
		}

		public IList<Shared.Cars.Car> WorkshopCars
		{
			get
			{
				return m_cars;
			}
			set
			{
				m_cars = value;
				CreateWorkshopCarList(value);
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

		public IEnumerable<GameObject> EmptySlots
		{
			get
			{
				List<GameObject> slots = new List<GameObject>();
				foreach (Transform child in m_content)
				{
					// Any child without a Car component counts, not only empty-slot prefabs.
					if (child.GetComponent<Car>() == null)
					{
						slots.Add(child.gameObject);
					}
				}
				return slots;
			}
		}

		public Car GetCarElement(Shared.Cars.Car car)
		{
			// Throws if no tile holds the given data.
			return CarElements.First((Car c) => c.CarData == car);
		}

		public void SetDefendingCar(Car car)
		{
			foreach (Car carElement in CarElements)
			{
				// Only the matching tile is marked, so passing null clears every tile.
				carElement.SetDefending(carElement == car);
			}
		}

		private Point GetPosition(int index)
		{
			// Slots fill row by row: with 3 per row, index 7 is column 1, row 2. m_carsPerRow must
			// be nonzero.
			return new Point
			{
				X = index % m_carsPerRow,
				Y = index / m_carsPerRow
			};
		}

		private static float OffsetFromSizeAndDistance(float size, float distance, int index)
		{
			// Each slot is preceded by one gap: index 2, size 100 and gap 10 give 200 + 30 = 230.
			return index * size + (index + 1) * distance;
		}

		private void PlaceSlot(RectTransform slot, int index)
		{
			Point position = GetPosition(index);
			slot.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, OffsetFromSizeAndDistance(m_carSize.y, m_carDistance.y, position.Y) + m_topOffset, m_carSize.y);
			slot.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, OffsetFromSizeAndDistance(CarSizeX, m_carDistance.x, position.X), CarSizeX);
		}

		private void PlaceCar(int index)
		{
			Car car = Instantiate(m_carPrefab, m_content);
			RectTransform slot = (RectTransform)car.transform;
			PlaceSlot(slot, index);
			m_carObjects.Add(car.gameObject);
			car.CarData = Cars[index];
			car.CarList = this;
			car.TapAction = CarTapAction;
			car.NoLongerUsable += OnCarNoLongerUsable;
			car.SetSprite(m_carSprites.GetSpriteByName(Cars[index].Model.Name));
			car.ShowDurability();
		}

		private void PlaceWorkshopCar(int index, Shared.Cars.Car carData)
		{
			Car car = Instantiate(m_carPrefab, m_content);
			RectTransform slot = (RectTransform)car.transform;
			PlaceSlot(slot, index);
			m_carObjects.Add(car.gameObject);
			car.CarData = carData;
			car.CarList = this;
			car.TapAction = CarTapAction;
			car.SetSprite(m_carSprites.GetSpriteByName(carData.Model.Name));
		}

		private void PlaceEmptySlot(int index)
		{
			GameObject emptySlot = Instantiate(m_emptySlotPrefab, m_content);
			RectTransform slot = (RectTransform)emptySlot.transform;
			PlaceSlot(slot, index);
			m_carObjects.Add(emptySlot);
		}

		private void CreateCarList(IList<Shared.Cars.Car> cars)
		{
			ClearCarList();
			// Tiles then read Cars[index], so placement follows descending power rating.
			m_cars = cars.OrderByDescending((Shared.Cars.Car c) => c.PowerRating).ToList();
			for (int i = 0; i < cars.Count; i++)
			{
				PlaceCar(i);
			}
			if (ShowEmptySlots)
			{
				for (int j = cars.Count; j < Capacity; j++)
				{
					PlaceEmptySlot(j);
				}
			}
			int slotCount = (ShowEmptySlots ? Capacity : cars.Count);
			// Height covers whole rows plus both offsets; for example, 7 slots at 3 per row give 3
			// rows.
			float y = m_topOffset + m_bottomOffset + Mathf.Ceil((float)slotCount / m_carsPerRow) * (m_carSize.y + m_carDistance.y);
			m_content.sizeDelta = new Vector2(0f, y);
		}

		private void CreateWorkshopCarList(IList<Shared.Cars.Car> cars)
		{
			ClearCarList();
			m_cars = cars.OrderByDescending((Shared.Cars.Car c) => c.PowerRating).ToList();
			int placedCount = 0;
			for (int i = 0; i < m_cars.Count; i++)
			{
				// Only cars with at most 4 stars and a rarity below the workshop level are listed;
				// placedCount packs them into consecutive slots.
				if (m_cars[i].Stars <= 4 && (int)m_cars[i].Rarity < Base.Buildings.Workshop.I.Level)
				{
					PlaceWorkshopCar(placedCount, m_cars[i]);
					placedCount++;
				}
			}
			// Capacity and empty slots play no part here; only the filtered cars set the row
			// count.
			float y = m_topOffset + m_bottomOffset + Mathf.Ceil((float)placedCount / m_carsPerRow) * (m_carSize.y + m_carDistance.y);
			m_content.sizeDelta = new Vector2(0f, y);
		}

		private void ClearCarList()
		{
			foreach (GameObject carObject in m_carObjects)
			{
				// DestroyImmediate removes the tiles at once, so the child scans in CarElements,
				// EmptySlots and GetFirstDurableCar see only the new tiles.
				UnityEngine.Object.DestroyImmediate(carObject);
			}
			m_carObjects.Clear();
		}

		public Car GetFirstDurableCar()
		{
			// Children are in build order, so after sorting this returns the highest-rated usable
			// car, or null when none is usable.
			for (int i = 0; i < m_content.childCount; i++)
			{
				Car car = m_content.GetChild(i).GetComponent<Car>();
				if (car != null && car.IsUsable)
				{
					return car;
				}
			}
			return null;
		}

		/// <summary>
		/// Forwards any tile's NoLongerUsable to CarNoLongerUsable; workshop tiles never subscribe.
		/// </summary>
		private void OnCarNoLongerUsable()
		{
			CarNoLongerUsable?.Invoke();
		}
	}
}
