/*
 * Shows the duel's opponent and reward with a list of cars to pick from, then passes the chosen
 * car, the opponent's car and the track to the race scene's static Game and loads that scene.
 * ShowDuelInfo draws m_duelInfo both from the setter, while the window is active, and from
 * OnEnable, so the duel info has to be set by the time the window opens. The selection is
 * m_selectedCar plus the Selected flag of each list element, and SelectCar and
 * SelectFirstUsableCar always change both together with the Go button's interactable state.
 */
using System.Collections.Generic;
using Base.Communication.Structs;
using Shared.Cars;
using Shared.Effects;
using Shared.Localization;
using Shared.Logic;
using Shared.Tutorial;
using Shared.UI;
using Shared.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Base.UI
{
    /// <summary>
    /// The opponent found for a duel, the reward for beating them and the player's cars to race
    /// with. Go starts the race with the chosen car.
    /// </summary>
    public class PreraceScreen : MenuWindow
    {
        public const string RaceSceneName = "Race";

        [SerializeField] private TextMeshProUGUI m_headerText;
        [SerializeField] private TextMeshProUGUI m_enemyNameText;
        [SerializeField] private TextMeshProUGUI m_enemyCarText;
        [SerializeField] private TextMeshProUGUI m_rewardText;
        [SerializeField] private TextMeshProUGUI m_startButtonLabel;
        [SerializeField] private Image m_enemyCarImage;
        [SerializeField] private Image m_enemyLeagueImage;
        [SerializeField] private CarSprites m_carSprites;
        [SerializeField] private LeagueSprites m_leagueSprites;
        [SerializeField] private CarList.CarList m_carListPrefab;
        [SerializeField] private RectTransform m_carListArea;
        /// <summary>
        /// The Go button; the tutorial finds it by its name, StartButton.
        /// </summary>
        [SerializeField] private Button m_startButton;
        [SerializeField] private GameObject m_closeButton;

        private DuelInfo m_duelInfo;
        private CarList.CarList m_carList;
        private Shared.Cars.Car m_selectedCar;

        public DuelInfo DuelInfo
        {
            set
            {
                m_duelInfo = value;

                // An inactive window is drawn later by OnEnable, so setting it while closed only
                // stores the value.
                if (gameObject.activeInHierarchy)
                {
                    ShowDuelInfo();
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // The list is made once and reused on every opening; when it reports that a car can no
            // longer be used, the selection is made again.
            m_carList = Instantiate(m_carListPrefab, m_carListArea);
            m_carList.ShowEmptySlots = false;
            m_carList.CarTapAction = SelectCar;
            m_carList.CarNoLongerUsable = SelectFirstUsableCar;
        }

        private void OnEnable()
        {
            m_headerText.text = Localizations.I.Translate("PRERACE_HEADER");
            m_startButtonLabel.text = Localizations.I.Translate("PRERACE_START").ToUpper();

            ShowDuelInfo();

            // The tutorial races with the car the server lends for it; the player may own none yet.
            m_carList.Cars = TutorialManager.I ? new List<Shared.Cars.Car> { TutorialManager.I.TemporaryCar } : (IList<Shared.Cars.Car>)Player.Cars;
            // This runs after Cars is filled, so the pick comes from the cars just shown and not
            // from a previous opening.
            SelectFirstUsableCar();

            if (TutorialManager.I)
            {
                // The tutorial leads through this screen, so it cannot be left halfway.
                m_closeButton.SetActive(false);
                Shared.Tutorial.Tutorial.I.DialogAction();
            }
            else
            {
                m_closeButton.SetActive(true);
            }
        }

        /// <summary>
        /// Bound to the Go button: races the selected car against the opponent on the duel's
        /// track.
        /// </summary>
        public void StartRace()
        {
            // Go is disabled when nothing can race, so this only stops a call made with no
            // selection.
            if (m_selectedCar == null)
            {
                return;
            }

            // The race scene reads these statics after it loads, so they are written before
            // LoadScene. The opponent's car is built from the server's struct.
            global::Race.Race.Game.SelectedTrack = m_duelInfo.track;
            global::Race.Race.Game.PlayerCar = m_selectedCar;
            global::Race.Race.Game.EnemyCar = Shared.Cars.Car.FromStruct(m_duelInfo.car);

            if (TutorialManager.I)
            {
                // A tutorial step pointing at Go ends with this tap.
                if (m_startButton.GetComponentInChildren<Highlight>() != null)
                {
                    Shared.Tutorial.Tutorial.I.DialogAction();
                }
                // This is cleared before the scene changes, after any tutorial step has been
                // advanced.
                TutorialManager.I.Base = false;
            }

            TransitionHandler.I.LoadScene(RaceSceneName);
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }

        private void ShowDuelInfo()
        {
            // The duel car's Model holds a model id, and that model's Name is used both as the
            // shown name and as the sprite key.
            var enemyCar = Models.Get(m_duelInfo.car.Model);

            m_enemyNameText.text = Localizations.I.Translate("PRERACE_OPPONENT", m_duelInfo.enemyName, TextUtils.Trophy, m_duelInfo.enemyRating);
            m_enemyCarText.text = enemyCar.Name + "\n" + TextUtils.GetStarsText(m_duelInfo.car.Stars);
            m_enemyCarImage.sprite = m_carSprites.GetSpriteByName(enemyCar.Name);
            // The server sends the league as an int, and it is read as the League enum value.
            m_enemyLeagueImage.sprite = m_leagueSprites.GetSprite((League)m_duelInfo.enemyLeague);
            m_rewardText.text = Localizations.I.Translate("PRERACE_REWARD", RewardToString(m_duelInfo.reward));
        }

        private static string RewardToString(DuelInfo.Reward reward)
        {
            // Coins come first, then metal, each after its symbol and separated by a space. A
            // lootbox appends " + " and the box's translated name.
            string text = TextUtils.Coin + TextUtils.IntToCurrency(reward.coins) + " " + TextUtils.Metal + TextUtils.IntToCurrency(reward.metal);
            if (reward.lootbox != null)
            {
                // The name key comes from the kind's position in LootboxTypes, so the third kind
                // reads LOOTBOX_NAME_2.
                text += " + " + Localizations.I.Translate("LOOTBOX_NAME_" + Data.LootboxTypes.GetIndex(Data.LootboxTypes.Get(reward.lootbox.Value.TypeId)));
            }
            return text;
        }

        private void SelectCar(CarList.Car car)
        {
            // A tap on an unusable car leaves the current selection and the Go button as they are.
            if (!car.IsUsable)
            {
                return;
            }

            m_selectedCar = car.CarData;
            foreach (var carElement in m_carList.CarElements)
            {
                // The elements are compared by reference, so only the tapped element ends up
                // marked.
                carElement.Selected = carElement == car;
            }
            m_startButton.interactable = true;
        }

        /// <summary>
        /// Picks the strongest car that can race; with none, Go is disabled.
        /// </summary>
        private void SelectFirstUsableCar()
        {
            var car = m_carList.GetFirstDurableCar();
            if (car != null)
            {
                SelectCar(car);
                return;
            }

            // With no car able to race, the selection is cleared so that StartRace returns early.
            m_selectedCar = null;
            foreach (var carElement in m_carList.CarElements)
            {
                carElement.Selected = false;
            }
            m_startButton.interactable = false;
        }
    }
}
