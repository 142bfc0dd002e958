/*
 * Workshop panel that shows one car's name, picture, rarity, stars, stat bars for its current and
 * next star level, and the coin and metal cost of upgrading it. ShowCarInfo caches the car and its
 * rarity-based costs, which Upgrade then checks against the player's balances. With enough of
 * both, a coroutine posts the car ID to the server, deducts the costs, stores the returned finish
 * time on the car in UTC and hands the car to Workshop; otherwise the not-enough-currency window
 * opens with Upgrade as its action.
 */
using System;
using System.Collections;
using Base.Buildings;
using Server;
using Shared.Cars;
using Shared.Effects;
using Shared.Logic;
using Shared.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Base.UI
{
    public class WorkshopCarInfoPanel : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI m_nameText = null;
        
        [SerializeField]
        private TextMeshProUGUI m_rarityAndStarsText = null;
        
        [SerializeField]
        private TextMeshProUGUI m_speedText = null;
        
        [SerializeField]
        private TextMeshProUGUI m_accelerationText = null;
        
        [SerializeField]
        private TextMeshProUGUI m_handlingText = null;
        
        [SerializeField]
        private TextMeshProUGUI m_coinCostText = null;
        
        [SerializeField]
        private TextMeshProUGUI m_metalCostText = null;

        [SerializeField]
        private TextMeshProUGUI m_upgradeText = null;
        
        [SerializeField]
        private Slider m_speedBar = null;

        [SerializeField]
        private Slider m_speedBarNextStar = null;

        [SerializeField]
        private Slider m_accelerationBar = null;

        [SerializeField]
        private Slider m_accelerationBarNextStar = null;
        
        [SerializeField]
        private Slider m_handlingBar = null;
        
        [SerializeField]
        private Slider m_handlingBarNextStar = null;

        [SerializeField]
        private Image m_carImage = null;

        [SerializeField]
        private Image m_bordersImage = null;

        [SerializeField]
        private Image m_backgroundImage = null;

        [SerializeField]
        private Image m_speedBarNextStarImage = null;

        [SerializeField]
        private Image m_accelerationBarNextStarImage = null;

        [SerializeField]
        private Image m_handlingBarNextStarImage = null;

        [SerializeField]
        private CarSprites m_carSprites = null;

        [SerializeField]
        private CarRarityColors m_carRarityColors = null;
        
        private Shared.Cars.Car m_car = null;
        
        /// <summary>
        /// The two greens the next-star bars pulse between.
        /// </summary>
        private Color m_nextStarBarStartingColor = new Color32(75, 183, 0, 255);
        private Color m_nextStarBarTargetColor = new Color32(50, 121, 0, 255);

        /// <summary>
        /// Bar ranges: a higher speed fills the speed bar, while a lower acceleration value fills
        /// the acceleration bar, so MaxAcceleration is smaller than MinAcceleration.
        /// </summary>
        private const float MinAcceleration = 4.0f;
        private const float MinSpeed = 5.8f;
        private const float MaxAcceleration = 1.35f;
        private const float MaxSpeed = 15.6f;

        /// <summary>
        /// Costs cached by ShowCarInfo for the balance check in Upgrade.
        /// </summary>
        private int m_coinCost = 0;
        private int m_metalCost = 0;
        
        public void ShowCarInfo(Shared.Cars.Car car)
        {
            m_car = car;
            m_coinCost = Workshop.I.CarUpgradeCoinCost(m_car.Rarity);
            m_metalCost = Workshop.I.CarUpgradeMetalCost(m_car.Rarity);
            gameObject.SetActive(true);
            
            m_nameText.text = car.Model.Name;

            m_carImage.sprite = m_carSprites.GetSpriteByName(car.Model.Name);
            
            TextUtils.SetRarityText(m_rarityAndStarsText, m_car.Rarity, true);
            TextUtils.AddStarsText(m_rarityAndStarsText, m_car.Stars);

            // Maps speed onto 0.1 to 1, and Mathf.Lerp clamps values outside the range; e.g. 10.7
            // gives (10.7 - 5.8) / 9.8 = 0.5, so the bar shows 0.55.
            m_speedBar.value = Mathf.Lerp(.1f, 1f, (car.MaximumSpeed - MinSpeed) / (MaxSpeed - MinSpeed));
            m_speedBarNextStar.value = Mathf.Lerp(.1f, 1f, (car.MaximumSpeedNextStar - MinSpeed) / (MaxSpeed - MinSpeed));
            
            // Reversed mapping: 1.35 fills the bar, 4.0 gives 0.1, and 2.675 gives t = 0.5 and a
            // value of 0.55.
            m_accelerationBar.value = Mathf.Lerp(1f, .1f,  (car.Acceleration - MaxAcceleration) / (MinAcceleration - MaxAcceleration));
            m_accelerationBarNextStar.value = Mathf.Lerp(1f, .1f,  (car.AccelerationNextStar - MaxAcceleration) / (MinAcceleration - MaxAcceleration));
            
            // Handling uses fixed values, not car data.
            m_handlingBar.value = .4f;
            m_handlingBarNextStar.value = .45f;
            
            // Pulses all three next-star bars between two greens, two seconds each way, looping
            // for as long as the tween runs; the pulse of an earlier showing gives way.
            LeanTween.cancel(gameObject);
            LeanTween.value(gameObject, v =>
            {
                m_speedBarNextStarImage.color = v;
                m_accelerationBarNextStarImage.color = v;
                m_handlingBarNextStarImage.color = v;

            }, 
                m_nextStarBarStartingColor,
                m_nextStarBarTargetColor, 2.0f)
                .setLoopPingPong();

            m_coinCostText.text = TextUtils.IntToCurrency(m_coinCost, false, 100);
            m_metalCostText.text = TextUtils.IntToCurrency(m_metalCost, false, 100);

            // Reset to white first, as the panel is reused for different cars; each cost above its
            // balance then turns red.
            m_coinCostText.color = m_metalCostText.color = Color.white;
            if (Currencies.I.Coins.Balance < m_coinCost)
            {
                m_coinCostText.color = Color.red;
            }
            
            if (Currencies.I.Metal.Balance < m_metalCost)
            {
                m_metalCostText.color = Color.red;
            }
            
            // The backslashes escape the colons, which a custom TimeSpan format needs as literals.
            m_upgradeText.text = Shared.Localization.Localizations.I.Translate("UPGRADE_BUTTON_TEXT", TextUtils.Clock, Workshop.I.CarUpgradeTime(m_car.Rarity).ToString(@"hh\:mm\:ss"));
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }

        public void Upgrade()
        {
            if (Currencies.I.Coins.Balance < m_coinCost ||
                Currencies.I.Metal.Balance < m_metalCost)
            {
                // Upgrade is handed over as the action, so the whole balance check can run again
                // from that window.
                BuildingMenuWindows.I.ShowNotEnoughCurrencyWindow(CurrencyUseReason.Upgrade, m_coinCost, m_metalCost, new UnityAction(Upgrade));
                return;
            }
            StartCoroutine(IUpgrade());
        }

        private IEnumerator IUpgrade()
        {
            // m_car is read from the field, so this is the car last given to ShowCarInfo.
            var request = Server.Server.Post("cars/upgrade", new Communication.Structs.Body<string>(m_car.ID));
            
            yield return request.SendWebRequest();

            var response = Server.Server.ParseResponse<UpgradeResponse>(request);
            // The request is disposed once its body is parsed.
            request.Dispose();
            
            // Costs are recomputed from the car's rarity here, not taken from the cached fields.
            Currencies.I.Coins.ChangeBalance(-Workshop.I.CarUpgradeCoinCost(m_car.Rarity));
            Currencies.I.Metal.ChangeBalance(-Workshop.I.CarUpgradeMetalCost(m_car.Rarity));
            
            // Stored before Workshop.UpgradeCar receives the car, so it sees the new finish time.
            m_car.UpgradeFinishTime = response.finishTime.ToUniversalTime();

            Workshop.I.UpgradeCar(m_car);
        }

        /// <summary>
        /// Shape of the parsed upgrade response.
        /// </summary>
        private struct UpgradeResponse
        {
            public double upgradeTime;
            public DateTime finishTime;
        }
    }
}
