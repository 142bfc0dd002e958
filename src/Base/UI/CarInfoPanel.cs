/*
 * Fills a garage panel with one car's name, sprite, rarity, stars, tag, stat bars and action
 * buttons. ShowCarInfo stores the car in m_car, which the sell, merge and repair actions and the
 * coroutines read afterwards, so it has to run before any of them. The win percentage comes from a
 * server request in a coroutine, with loading spinners shown until it answers. While the car is
 * under repair, a second coroutine redraws the diamond cost once per second. Repair spends
 * diamonds only after the server accepts the request, then refreshes the garage and closes the
 * panel.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Base.Communication.Structs;
using Server;
using Shared.Cars;
using Shared.Localization;
using Shared.Logic;
using Shared.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Car = Shared.Cars.Car;

namespace Base.UI
{
    public class CarInfoPanel : MonoBehaviour
    {
        public GarageWindow Garage;
        [SerializeField]
        private TextMeshProUGUI m_nameText;
        [SerializeField]
        private TextMeshProUGUI m_rarityAndStarsText;
        [SerializeField]
        private TextMeshProUGUI m_tagText;
        [SerializeField]
        private TextMeshProUGUI m_speedText;
        [SerializeField]
        private TextMeshProUGUI m_accelerationText;
        [SerializeField]
        private TextMeshProUGUI m_handlingText;
        [SerializeField]
        private TextMeshProUGUI m_repairText;
        [SerializeField]
        private TextMeshProUGUI m_winPercentageLabel;
        [SerializeField]
        private TextMeshProUGUI m_winPercentageText;
        [SerializeField]
        private TextMeshProUGUI m_mergeText;
        [SerializeField]
        private TextMeshProUGUI m_sellText;
        [SerializeField]
        private List<GameObject> m_loadingSpinners;
        [SerializeField]
        private Slider m_speedBar;
        [SerializeField]
        private Slider m_accelerationBar;
        [SerializeField]
        private Slider m_handlingBar;
        [SerializeField]
        private Button m_mergeButton;
        [SerializeField]
        private Button m_sellButton;
        [SerializeField]
        private Button m_repairButton;
        [SerializeField]
        private Image m_carImage;
        [SerializeField]
        private Image m_backgroundImage;
        [SerializeField]
        private Image m_bordersImage;
        [SerializeField]
        private CarSprites m_carSprites;
        [SerializeField]
        private CarRarityColors m_carRarityColors;
        [SerializeField]
        private CarSellPrompt m_carSellPrompt;
        [SerializeField]
        private CarMergeWindow m_carMergeWindow;
        /// <summary>
        /// Set by ShowCarInfo and shared by the button handlers and the coroutines.
        /// </summary>
        private Car m_car;
        /// <summary>
        /// For acceleration a lower value fills more of the bar, so the "Min" bound (4) is larger
        /// than the "Max" bound (1.35).
        /// </summary>
        private const float MinAcceleration = 4f;
        private const float MinSpeed = 5.8f;
        private const float MaxAcceleration = 1.35f;
        private const float MaxSpeed = 15.6f;

        public void ShowCarInfo(Car car)
        {
            gameObject.SetActive(true);
            m_car = car;
            m_nameText.text = car.Model.Name;
            m_carImage.sprite = m_carSprites.GetSpriteByName(car.Model.Name);
            StartCoroutine(IFetchStats());
            TextUtils.SetRarityText(m_rarityAndStarsText, m_car.Rarity, true);
            TextUtils.AddStarsText(m_rarityAndStarsText, m_car.Stars);
            TextUtils.SetTagText(m_tagText, m_car.Model.Tag, true);
            m_speedText.text = Localizations.I.Translate("CAR_INFO_VALUE_SPEED");
            m_accelerationText.text = Localizations.I.Translate("CAR_INFO_VALUE_ACCELERATION");
            m_handlingText.text = Localizations.I.Translate("CAR_INFO_VALUE_HANDLING");
            m_winPercentageLabel.text = Localizations.I.Translate("CAR_INFO_VALUE_WIN_PERCENTAGE");
            m_mergeText.text = Localizations.I.Translate("CAR_INFO_BUTTON_MERGE");
            m_sellText.text = Localizations.I.Translate("CAR_INFO_BUTTON_SELL");
            // Mathf.Lerp clamps t to 0..1, so the bar stays between 0.1 and 1. A speed of 10.7
            // gives t = (10.7 - 5.8) / 9.8 = 0.5, so the bar is 0.1 + 0.9 * 0.5 = 0.55.
            m_speedBar.value = Mathf.Lerp(0.1f, 1f, (car.MaximumSpeed - MinSpeed) / (MaxSpeed - MinSpeed));
            // The range is reversed: 1.35 gives a full bar and 4 gives 0.1. An acceleration of
            // 2.675 gives t = 0.5, so the bar is 0.55.
            m_accelerationBar.value = Mathf.Lerp(1f, 0.1f, (car.Acceleration - MaxAcceleration) / (MinAcceleration - MaxAcceleration));
            m_handlingBar.value = 0.4f;
            // Matches other cars of the same model that are not this instance and not in the
            // active mission.
            bool mergePred(Car c) => c.Model._id == car.Model._id && c != car && !InMission(c);
            // Selling is hidden when the player owns only one car or this car is in a mission.
            m_sellButton.gameObject.SetActive(Player.Cars.Count > 1 && !InMission(car));
            m_mergeButton.gameObject.SetActive(Player.Cars.Any(mergePred) && !InMission(car));
            // The repair button is shown only while a repair timer is running. The coroutine hides
            // it again when the count reaches zero.
            if (m_car.RepairTimeRemaining() > 0)
            {
                StartCoroutine(IUpdateRepairCost());
            }
            else
            {
                m_repairButton.gameObject.SetActive(false);
            }
        }

        public void ShowSellPrompt()
        {
            m_carSellPrompt.Car = m_car;
            m_carSellPrompt.gameObject.SetActive(true);
        }

        public void OpenMergeWindow()
        {
            m_carMergeWindow.OriginalCar = m_car;
            m_carMergeWindow.gameObject.SetActive(true);
            // The merge window takes the place of this panel.
            Close();
        }

        public void Repair()
        {
            StartCoroutine(IRepair());
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }

        private IEnumerator IFetchStats()
        {
            foreach (var spinner in m_loadingSpinners)
            {
                spinner.SetActive(true);
            }
            // Hidden so that an old value is not visible while the new request is pending.
            m_winPercentageText.gameObject.SetActive(false);
            var query = new Dictionary<string, string>{{ "carId", m_car.ID }};
            var request = Server.Server.Get("cars/statistics", query);
            yield return request.SendWebRequest();
            var stats = Server.Server.ParseResponse<CarStatistics>(request);
            if (stats.winFraction != null)
            {
                // A fraction of 0.5 is shown as "50".
                m_winPercentageText.text = (100.0 * stats.winFraction.Value).ToString();
            }
            else
            {
                // A null winFraction means the server returned no value, so a translated
                // placeholder is shown instead.
                m_winPercentageText.text = Localizations.I.Translate("NOT_APPLICABLE");
            }
            m_winPercentageText.gameObject.SetActive(true);
            foreach (var spinner in m_loadingSpinners)
            {
                spinner.SetActive(false);
            }
        }

        private IEnumerator IUpdateRepairCost()
        {
            m_repairButton.gameObject.SetActive(true);
            var timeRemaining = m_car.RepairTimeRemaining();
            // Starting at 0 means the first pass writes the label whenever RushCost returns
            // something other than 0.
            var repairCost = 0;
            // Counts down its own copy of the timer once per second rather than re-reading the
            // car. The label is rewritten only when the rounded rush cost changes.
            while (timeRemaining > 0)
            {
                var newRepairCost = MathUtils.RushCost(timeRemaining);
                if (repairCost != newRepairCost)
                {
                    repairCost = newRepairCost;
                    m_repairText.text = Localizations.I.Translate("CAR_INFO_BUTTON_REPAIR") + "\n" +
                        repairCost + TextUtils.Diamond;
                }
                yield return new WaitForSeconds(1f);
                --timeRemaining;
            }
            m_repairButton.gameObject.SetActive(false);
        }

        private IEnumerator IRepair()
        {
            // The cost is recomputed from the time left at the moment of the click.
            var cost = MathUtils.RushCost(m_car.RepairTimeRemaining());
            if (!Currencies.I.Diamonds.HasEnough(cost))
            {
                NotEnoughDiamondsWindow.Show();
                yield break;
            }
            var request = Server.Server.Post("cars/repair", (m_car.ID, cost));
            yield return request.SendWebRequest();
            // If the request fails, the method stops here, before any diamonds are spent or the
            // car is changed.
            if (!Server.Server.DisposeRequest(request)) yield break;
            // The local balance and car state change only after the server has confirmed the
            // repair.
            Currencies.I.Diamonds.ChangeBalance(-cost);
            m_car.Repair();
            Garage.Refresh();
            Close();
        }

        /// <summary>
        /// With no active mission the left side is null, so any car with a non-null ID counts as
        /// not in a mission.
        /// </summary>
        private static bool InMission(Car car) =>
            Missions.ActiveMission?.Car.Value._id == car.ID;

        /// <summary>
        /// Holds the deserialized statistics response. A null winFraction means there is no win
        /// data for the car.
        /// </summary>
        private struct CarStatistics
        {
            public double? winFraction;
        }
    }
}
