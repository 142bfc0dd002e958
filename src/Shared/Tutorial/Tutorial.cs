/*
 * Runs a first-run tutorial as a numbered sequence of steps held in Player.TutorialProgress.Step.
 * Each call to DialogAction runs the entry of m_dialogActions at the current step, increments the
 * step and posts the new value to the server. The actions pick localized dialog text from
 * m_dialogKeys by step, attach fingers and Highlight components to UI, start races, pan the map to
 * buildings and subscribe to static window events that move a finger as menus open. Some steps
 * advance through other paths, such as a car being made defending, a name being accepted or an
 * extra increment. The last step requests rewards, flies them to the currency counters and loads
 * the Base scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Base.Buildings;
using Base.Communication.Structs;
using Base.Input;
using Base.UI;
using Base.UI.CarList;
using Headquarters = Base.Buildings.Headquarters;
using Lot = Base.Buildings.Lot;
using Shared.Analytics;
using Shared.Android;
using Shared.Loot;
using Shared.Localization;
using Shared.PlayFab;
using Shared.Utilities;
using Shared.Logic;
using TextUtils = Shared.Utilities.TextUtils;
using PlayFab;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using Button = UnityEngine.UI.Button;
using Car = Base.UI.CarList.Car;
using GarageWindow = Base.UI.GarageWindow;

namespace Shared.Tutorial
{
    public class Tutorial : MonoBehaviour
    {
        public static Tutorial I;

        /// <summary>
        /// GetCurrencyTextPosition places the currency counters at half of this height, 960, minus
        /// m_currencyTextYOffset.
        /// </summary>
        private const int REFERENCE_SCREEN_HEIGHT = 1920;

        [SerializeField] private Image m_backgroundImage;
        [SerializeField] private Button m_dialogButton;
        [SerializeField] private TextMeshProUGUI m_dialogText;
        [SerializeField] private InputField m_nameField;
        [SerializeField] private TutorialFinger m_fingerPrefab;
        [SerializeField] private GameObject m_dialogObject;
        [SerializeField] private GameObject m_rewards;
        [SerializeField] private float m_fingerButtonMinY;
        [SerializeField] private float m_fingerButtonMaxY;
        [SerializeField] private float m_fingerBuildingMinY;
        [SerializeField] private float m_fingerBuildingMaxY;
        [SerializeField] private float m_rewardShowDelay;
        [SerializeField] private float m_rewardFlyDuration;
        [SerializeField] private int m_coinTextX;
        [SerializeField] private int m_metalTextX;
        [SerializeField] private int m_diamondTextX;
        [SerializeField] private float m_currencyTextYOffset;
        [SerializeField] private Color m_emptyGarageSlotHighlightColor;
        [SerializeField] private float m_emptyGarageSlotHighlightAnimDuration;
        [SerializeField] private GameObject m_emptyGarageSlotTextPrefab;

        /// <summary>
        /// Indexed by step number, and a null entry yields empty text. DialogAction runs an action
        /// before incrementing the step, so most actions show the text for step + 1 through
        /// ShowNextDialogText. There are 38 keys against 36 actions because delayed and
        /// extra-increment paths read indices past the last action.
        /// </summary>
        private string[] m_dialogKeys = {
            "TUTORIAL_WELCOME",
            "TUTORIAL_FIRST_RACE",
            null,
            null,
            "TUTORIAL_FIRST_RACE_1",
            "TUTORIAL_FIRST_RACE_2",
            null,
            "TUTORIAL_OPEN_BOX",
            null,
            null,
            "TUTORIAL_BUILD_HEADQUARTERS",
            null,
            null,
            "TUTORIAL_SECOND_RACE",
            "TUTORIAL_SECOND_RACE_1",
            "TUTORIAL_SECOND_RACE_2",
            null,
            "TUTORIAL_OPEN_BOX_1",
            null,
            null,
            "TUTORIAL_BUILD_GARAGE",
            null,
            null,
            "TUTORIAL_VISIT_GARAGE",
            "TUTORIAL_UPGRADE_HEADQUARTERS",
            null,
            "TUTORIAL_THIRD_RACE",
            "TUTORIAL_NO_BOX",
            "TUTORIAL_STEAL",
            "TUTORIAL_DEFENSE_CAR_1",
            "TUTORIAL_DEFENSE_CAR_2",
            "TUTORIAL_DEFENSE_CAR_3",
            null,
            "TUTORIAL_NAME",
            null,
            "TUTORIAL_PROFILE",
            "TUTORIAL_FINISH",
            null
        };

        /// <summary>
        /// Replaces the key at the same step index when ShowAlternativeText is set. Steps 7 and 17
        /// reach it through ShowDialogText in HighlightWarehouse, and step 27 is read by the
        /// step-26 ActivateDialog.
        /// </summary>
        private Dictionary<int, string> m_alternativeDialogKeys = new Dictionary<int, string>
        {
            {7, "TUTORIAL_OPEN_BOX_ALT"},
            {17, "TUTORIAL_OPEN_BOX_1_ALT"},
            {27, "TUTORIAL_NO_BOX_ALT"},
        };

        /// <summary>
        /// ResumeTutorial rolls a saved step back to the nearest value in this list that does not
        /// exceed it. Because the list starts at 0, any non-negative step finds a match.
        /// </summary>
        private static int[] s_resumableSteps =
        {
            0,
            1,
            7,
            9,
            11,
            17,
            19,
            21,
            24,
            27,
            32,
            34,
            35,
        };

        /// <summary>
        /// Position in the list equals step number. The list is built in Awake and has 36 entries,
        /// so DialogAction stops at step 36.
        /// </summary>
        private List<Action> m_dialogActions;
        /// <summary>
        /// GetDialogText clears this flag the first time it substitutes an alternative key, so a
        /// single setting affects one dialog only.
        /// </summary>
        public static bool ShowAlternativeText = false;
        private GameObject m_loadingSpinner;
        private GameObject m_emptyGarageSlotsText;

        public delegate void StopHighlight();
        /// <summary>
        /// Raised by DialogAction before every step that runs through it, to end the highlights
        /// shown by the previous step.
        /// </summary>
        public static event StopHighlight OnStopHighlight;

        private void Awake()
        {
            // Returning here leaves the dialog text, the action list and the spinner unset, so
            // nothing else in this instance should run after a finished tutorial.
            if (Player.TutorialProgress.Finished) return;

            I = this;

            // Runs before the action list exists and reads only the current step, so the dialog
            // already shows text when the scene opens on a resumed step.
            ShowInitialDialogText();
            m_dialogActions = new List<Action>
            {
                ShowNextDialogText,
                FirstRace,
                HighlightGoButton,
                Next,
                HighlightRaceButtons,
                StartRace,
                HideImages,
                HighlightWarehouse,
                HighlightBox,
                HighlightBase,
                ZoomToHeadquarters,
                SecondRace,
                HideImagesAndIncrementStep,
                Next,
                ShowNextDialogText,
                StartRace,
                HideImages,
                HighlightWarehouse,
                HighlightBox,
                HighlightBase,
                ZoomToGarageLot,
                HighlightGarageWithDelay,
                HighlightEmptyCarSlots,
                ZoomToHeadquarters,
                ThirdRace,
                HideImages,
                ActivateDialog,
                ShowNextDialogText,
                HighlightGarage,
                ActivateDialog,
                HighlightCarActivateButton,
                ShowDialogText,
                ShowNameField,
                Next,
                DelayedShowNextDialogText,
                Finish
            };

            // The null-conditional operator makes the spinner null when no object carries the
            // OverlayCanvas tag.
            m_loadingSpinner = GameObject.FindWithTag("OverlayCanvas")?.transform.Find("LoadingSpinner").gameObject;
        }

        private void Start()
        {
            Initialize();
        }

        /// <summary>
        /// BuildingMenu, UpgradeWindow and BuildWindow hold static handlers that capture this
        /// instance's fingers, so they are cleared when it goes away.
        /// </summary>
        private void OnDestroy()
        {
            BuildingMenu.RemoveEventHandlers();
            UpgradeWindow.RemoveEventHandlers();
            BuildWindow.RemoveEventHandlers();
        }

        /// <summary>
        /// Example: a saved step of 23 maps to 21. If the player owns no cars it becomes 7, and if
        /// no buildings exist either, it stays 7 because the building check only lowers values
        /// above 9.
        /// </summary>
        public static void ResumeTutorial()
        {
            int lastPossibleStep = s_resumableSteps.Last(s => s <= Player.TutorialProgress.Step);
            // The car check runs first, so a step already lowered to 7 is never touched by the
            // building check below.
            if (lastPossibleStep > 7 && Player.Cars.Count == 0) lastPossibleStep = 7;
            if (lastPossibleStep > 9 && Base.Buildings.Buildings.BuildingData.Count == 0) lastPossibleStep = 9;
            Player.TutorialProgress.Step = lastPossibleStep;
        }

        /// <summary>
        /// In the base scene every navbar button is hidden. Steps such as FirstRace,
        /// HighlightWarehouse and HighlightNavbarButton later switch single buttons back on.
        /// </summary>
        private void Initialize()
        {
            if (TutorialManager.I.Base)
            {
                foreach (NavbarButton b in UnityEngine.Object.FindObjectsOfType<NavbarButton>())
                {
                    b.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Re-runs the action of the step just completed, since DialogAction increments after
        /// running it. This needs a step of at least 1.
        /// </summary>
        private void PreviousAction()
        {
            m_dialogActions[Player.TutorialProgress.Step - 1]();
        }

        /// <summary>
        /// The alternative key is chosen only when the caller allows it, the static flag is set and
        /// the step has an entry; using one resets the flag.
        /// </summary>
        private string GetDialogText(int step, bool allowAlternativeText)
        {
            string key;
            if (allowAlternativeText && ShowAlternativeText && m_alternativeDialogKeys.ContainsKey(step))
            {
                key = m_alternativeDialogKeys[step];
                ShowAlternativeText = false;
            }
            else
            {
                key = m_dialogKeys[step];
            }
            // Null keys come from the gaps in m_dialogKeys and turn into empty text instead of a
            // translation lookup.
            return key != null ? Localizations.I.Translate(key) : string.Empty;
        }

        private void ShowDialogText()
        {
            m_dialogText.text = GetDialogText(Player.TutorialProgress.Step, true);
            ShowImages();
        }

        /// <summary>
        /// Step + 1 is used because this usually runs as the current step's action before
        /// DialogAction increments. Example: the step-0 action shows key 1, the first-race text.
        /// </summary>
        private void ShowNextDialogText()
        {
            m_dialogText.text = GetDialogText(Player.TutorialProgress.Step + 1, true);
            ShowImages();
        }

        /// <summary>
        /// Example: a tutorial resumed at step 9 finds a null key there and falls back to key 10,
        /// the headquarters text. Alternatives are never used here, so the flag is not consumed on
        /// scene start.
        /// </summary>
        private void ShowInitialDialogText()
        {
            string text = GetDialogText(Player.TutorialProgress.Step, false);
            if (string.IsNullOrEmpty(text))
            {
                text = GetDialogText(Player.TutorialProgress.Step + 1, false);
            }
            m_dialogText.text = text;
            ShowImages();
        }

        /// <summary>
        /// Same step + 1 lookup as ShowNextDialogText, but it passes arguments to the translation
        /// and ignores alternative keys.
        /// </summary>
        private void ShowNextDialogTextWithArgs(params object[] args)
        {
            m_dialogText.text = m_dialogKeys[Player.TutorialProgress.Step + 1] == null ? string.Empty :
                Localizations.I.Translate(m_dialogKeys[Player.TutorialProgress.Step + 1], args);
            ShowImages();
        }

        private void DelayedShowNextDialogText()
        {
            StartCoroutine(IDelayedShowNextDialogText());
        }

        /// <summary>
        /// DialogAction increments the step during the 3-second wait. Started at step 34,
        /// ActivateDialog therefore sees step 35 and shows key 36, the finish text.
        /// </summary>
        private IEnumerator IDelayedShowNextDialogText()
        {
            HideImages();
            yield return new WaitForSeconds(3.0f);
            ActivateDialog();
        }

        /// <summary>
        /// Runs at step 32 and shows key 33, the name prompt. While the field stays active,
        /// DialogAction sends the name instead of advancing.
        /// </summary>
        private void ShowNameField()
        {
            ShowNextDialogText();
            m_nameField.gameObject.SetActive(true);
            m_nameField.onEndEdit.AddListener(name =>
            {
                SendDisplayName();
            });
            // A changed name may be sent by the dialog again.
            m_nameField.onValueChanged.AddListener(name => m_dialogButton.enabled = true);
            m_nameField.ActivateInputField();
            // The value-changed listener is attached first, so a prefilled name that differs from
            // the current text also enables the dialog button.
            m_nameField.text = PlayGamesManager.UserName;
        }

        /// <summary>
        /// Returns without effect once the step has passed the last action.
        /// </summary>
        public void DialogAction()
        {
            if (Player.TutorialProgress.Step >= m_dialogActions.Count)
            {
                return;
            }

            // An active name field diverts taps to SendDisplayName. The step then advances only in
            // ISendNameToOurServer, and HighlightProfile hides the field so later taps run actions
            // again.
            if (m_nameField == null || !m_nameField.gameObject.activeSelf)
            {
                OnStopHighlight?.Invoke();
                // The fingers are gone, and so go the handlers that moved them (ZoomToHeadquarters,
                // ZoomToGarageLot), before the next step adds its own.
                BuildingMenu.RemoveEventHandlers();
                UpgradeWindow.RemoveEventHandlers();
                BuildWindow.RemoveEventHandlers();

                Analytics.Analytics.TutorialProgressEvent(Player.TutorialProgress.Step,
                    m_dialogActions[Player.TutorialProgress.Step].GetDelegateName());

                // Actions read Step before it is incremented. Coroutine actions that wait first
                // see the incremented value instead.
                m_dialogActions[Player.TutorialProgress.Step]();
                ++Player.TutorialProgress.Step;

                // The incremented value is posted, and the request is neither awaited nor checked.
                StartCoroutine(ISendProgress(Player.TutorialProgress.Step));
            }
            else
            {
                SendDisplayName();
            }
        }

        /// <summary>
        /// GetComponentsInChildren includes the root, so the button's own Image is highlighted
        /// along with every nested Image.
        /// </summary>
        private void HighlightButton(Transform button)
        {
            foreach (Image image in button.GetComponentsInChildren<Image>())
            {
                image.gameObject.AddComponent<Highlight>();
            }
        }

        private void HighlightGoButton()
        {
            var button = GameObject.Find("StartButton").transform;
            ShowFinger(button);
            HighlightButton(button);
        }

        private void HighlightPlayButton()
        {
            var button = GameObject.Find("RaceButton").transform;
            // The finger sits on the race button and is moved with an upward offset of 50 units.
            ShowFinger(button).Move(button.transform, Vector3.up * 50.0f);
            HighlightButton(button);
        }

        private void HighlightRaceButtons()
        {
            ShowNextDialogText();
            HighlightButton(GameObject.Find("TurnLeftImage").transform);
            HighlightButton(GameObject.Find("TurnRightImage").transform);
        }

        private void StartRace()
        {
            HideImages();
            global::Race.Race.Game.I.StartCountdown();
        }

        /// <summary>
        /// Shows the dialog and the step + 1 text, reveals the button hidden by Initialize and sets
        /// its TutorialActive. The dialog button is disabled, so tapping the dialog does nothing
        /// until something enables it again.
        /// </summary>
        private void HighlightNavbarButton(NavbarButton button)
        {
            ShowImages();
            ShowNextDialogText();
            button.gameObject.SetActive(true);
            ShowFinger(button.transform).Move(button.transform, Vector3.up * 50.0f);
            HighlightButton(button.transform);
            button.TutorialActive = true;
            m_dialogButton.enabled = false;
        }

        private void HighlightBase()
        {
            this.HighlightNavbarButton(NavbarBaseButton.I);
        }

        private void HighlightRace()
        {
            this.HighlightNavbarButton(NavbarRaceButton.I);
        }

        private void HighlightGarageWithDelay()
        {
            StartCoroutine(IHighlightGarageWithDelay());
        }

        private void HighlightGarage()
        {
            this.HighlightNavbarButton(NavbarGarageButton.I);
        }

        private IEnumerator IHighlightGarageWithDelay()
        {
            yield return new WaitForSeconds(1.0f);
            this.HighlightNavbarButton(NavbarGarageButton.I);
        }

        private void HighlightProfile()
        {
            m_nameField.gameObject.SetActive(false);
            this.HighlightNavbarButton(NavbarProfileButton.I);
            // Overwrites the text set by HighlightNavbarButton with the same step + 1 key, now
            // formatted with the player's name.
            ShowNextDialogTextWithArgs(Player.Name);
        }

        /// <summary>
        /// ActivateDialog first shows the step + 1 text, which is null at steps 8 and 18.
        /// ShowDialogText then replaces it with the current step's key, which is where the
        /// alternative box text can appear.
        /// </summary>
        private void HighlightWarehouse()
        {
            ActivateDialog();
            ShowDialogText();
            NavbarBaseButton.I.ShowWindow();
            NavbarWarehouseButton.I.gameObject.SetActive(true);
            ShowFinger(NavbarWarehouseButton.I.transform).Move(NavbarWarehouseButton.I.transform, Vector3.up * 50.0f);
            HighlightButton(NavbarWarehouseButton.I.transform);
            NavbarWarehouseButton.I.TutorialActive = true;
            m_dialogButton.enabled = false;
        }

        private void HighlightEmptyCarSlots()
        {
            HideImages();
            StartCoroutine(IHighlightEmptyCarSlots());
        }

        /// <summary>
        /// Waits one second before looking up the garage window, then pulses the Panel image of
        /// each empty slot between its starting colour and the highlight colour.
        /// </summary>
        private IEnumerator IHighlightEmptyCarSlots()
        {
            yield return new WaitForSeconds(1.0f);

            GarageWindow window = FindObjectOfType<GarageWindow>();
            List<Image> images = new List<Image>();
            foreach (GameObject slot in window.CarListWidget.EmptySlots)
            {
                images.Add(slot.transform.Find("Panel").GetComponent<Image>());
            }

            // Needs at least one empty slot; the first panel's colour is what every panel is
            // restored to.
            Color startColor = images[0].color;
            LeanTween.value(window.gameObject, c =>
            {
                foreach (Image image in images)
                {
                    image.color = c;
                }
            }, startColor, m_emptyGarageSlotHighlightColor, m_emptyGarageSlotHighlightAnimDuration).setLoopPingPong();

            GameObject canvas = GameObject.FindWithTag("Canvas");
            m_emptyGarageSlotsText = Instantiate(m_emptyGarageSlotTextPrefab, canvas.transform);
            string format = Localizations.I.Translate("TUTORIAL_EMPTY_GARAGE_SLOTS");
            // The slot count fills the translated format. Example: three empty slots replace {0}
            // with 3.
            string text = string.Format(format, images.Count);
            m_emptyGarageSlotsText.GetComponentInChildren<TextMeshProUGUI>().text = text;
            // Tapping the note destroys it, cancels every tween on the window object, restores the
            // colours and highlights the base button. IZoomToHeadquarters also destroys the note
            // if it is still present.
            m_emptyGarageSlotsText.GetComponentInChildren<Button>().onClick.AddListener(() =>
            {
                Destroy(m_emptyGarageSlotsText);
                m_emptyGarageSlotsText = null;

                LeanTween.cancel(window.gameObject);
                foreach (Image image in images)
                {
                    image.color = startColor;
                }

                HighlightBase();
            });
        }

        /// <summary>
        /// Points at the defend button of the car with the highest PowerRating.
        /// </summary>
        private void HighlightCarActivateButton()
        {
            HideImages();
            m_dialogButton.enabled = true;
            GarageWindow garageWindow = FindObjectOfType<GarageWindow>();
            IEnumerable<Car> cars = garageWindow.CarListWidget.CarElements;
            Car maxPowerRatingCar = cars.MaxElement(c => c.CarData.PowerRating);
            TutorialFinger finger = ShowFinger(maxPowerRatingCar.DefendingButton.transform);
            finger.ShowText("TUTORIAL_FINGER_SET_AS_DEFENSE");
            maxPowerRatingCar.MadeDefending += () =>
            {
                Destroy(finger.gameObject);
                // This step advances without a dialog tap: one second after the car becomes
                // defending, DialogAction runs step 31.
                Invoke("DialogAction", 1.0f);
            };
        }

        private void HighlightBox()
        {
            HideImages();
            Box box = FindObjectOfType<Box>();
            ShowFinger(box.transform);
            HighlightButton(box.transform);
        }

        private void HighlightCar()
        {
            Car car = FindObjectOfType<Car>();
            ShowFinger(car.transform);
            m_dialogButton.enabled = false;
        }

        private TutorialFinger ShowFinger(Transform parent)
        {
            return Instantiate(m_fingerPrefab, parent);
        }

        private void ZoomToHeadquarters()
        {
            StartCoroutine(IZoomToHeadquarters());
        }

        /// <summary>
        /// Used at steps 10 and 23. It uses HQLot when that object exists, otherwise
        /// Headquarters.I, and makes the chosen object targetable.
        /// </summary>
        private IEnumerator IZoomToHeadquarters()
        {
            if (m_emptyGarageSlotsText != null)
            {
                Destroy(m_emptyGarageSlotsText);
                m_emptyGarageSlotsText = null;
            }

            HideImages();
            GameObject go = GameObject.Find("HQLot") ?? Headquarters.I.gameObject;
            Lot lot = go.GetComponent<Lot>();
            if (lot != null)
            {
                lot.Targetable = true;
            }
            else
            {
                Headquarters.I.Targetable = true;
            }
            // The finger and its handlers are created only after the camera has finished centring
            // on the building.
            yield return StartCoroutine(MapInput.I.ICenterToBuilding(go.transform.position));
            var finger = ShowFinger(go.transform);
            // These static handlers are removed when the step moves on (DialogAction) or in
            // OnDestroy, so they move this step's finger only.
            BuildingMenu.Opened += (menu) =>
            {
                // The finger follows the player through menu, upgrade and build windows, and
                // returns to the building when a window closes.
                finger.Move(menu.UpgradeButton);
                finger.ShowText("TUTORIAL_FINGER_OPEN_UPGRADE_WINDOW");
            };
            BuildingMenu.Closed += (menu) =>
            {
                finger.Move(go.transform);
                finger.ShowText("TUTORIAL_FINGER_OPEN_MENU");
            };
            UpgradeWindow.Opened += (window) =>
            {
                finger.Move(window.UpgradeButton.transform);
                finger.HideText();
            };
            UpgradeWindow.Closed += (window) =>
            {
                finger.Move(go.transform);
                finger.ShowText("TUTORIAL_FINGER_OPEN_MENU");
            };
            BuildWindow.Opened += (window) =>
            {
                finger.Move(window.BuildingCards[0].transform);
                finger.ShowText("TUTORIAL_FINGER_BUILD");
            };
            // Only a building that carries Headquarters gets the upgrade-started handler. In that
            // case the finger is hidden when the upgrade begins and the handler list is cleared,
            // so the handler runs once.
            Headquarters hq = go.GetComponent<Headquarters>();
            if (hq != null)
            {
                hq.OnUpgradeStarted += () =>
                {
                    finger.gameObject.SetActive(false);
                    hq.ClearOnUpgradeStarted();
                };
                // Raises the finger by 150 units above the building's origin.
                finger.transform.localPosition += Vector3.up * 150.0f;
                finger.ShowText("TUTORIAL_FINGER_OPEN_MENU");
            }
            else
            {
                finger.ShowText("TUTORIAL_FINGER_OPEN_BUILD_WINDOW");
            }
        }

        private void ZoomToGarageLot()
        {
            StartCoroutine(IZoomToGarageLot());
        }

        /// <summary>
        /// The same pattern as IZoomToHeadquarters for the lot named Lot_2, with only a
        /// build-window handler.
        /// </summary>
        private IEnumerator IZoomToGarageLot()
        {
            HideImages();
            GameObject lot = GameObject.Find("Lot_2");
            lot.GetComponent<Lot>().Targetable = true;
            yield return StartCoroutine(MapInput.I.ICenterToBuilding(lot.transform.position));
            var finger = ShowFinger(lot.transform);
            finger.ShowText("TUTORIAL_FINGER_OPEN_BUILD_WINDOW");
            BuildWindow.Opened += (window) =>
            {
                finger.Move(window.BuildingCards[0].transform);
                finger.ShowText("TUTORIAL_FINGER_BUILD");
            };
        }

        /// <summary>
        /// A step with no effect of its own; DialogAction still logs it, increments the step and
        /// posts progress.
        /// </summary>
        private void Next()
        {
        }

        private void Finish()
        {
            StartCoroutine(IFinish());
        }

        /// <summary>
        /// Runs at step 35. The reward amounts come from the server response and fill the Coin,
        /// Metal and Diamond texts under m_rewards.
        /// </summary>
        private IEnumerator IFinish()
        {
            UnityWebRequest request = Server.Server.Post("ftue/give-tutorial-reward", new EmptyBody());
            yield return request.SendWebRequest();

            var rewards = Server.Server.ParseResponse<CurrencyBalances>(request);
            GetRewardObject("Coin").GetComponent<TextMeshProUGUI>().text = $"{rewards.coins}{TextUtils.Coin}";
            GetRewardObject("Metal").GetComponent<TextMeshProUGUI>().text = $"{rewards.metal}{TextUtils.Metal}";
            GetRewardObject("Diamond").GetComponent<TextMeshProUGUI>().text = $"{rewards.diamonds}{TextUtils.Diamond}";

            // By this point the step is 36, so key 37 is empty. The call serves to show the
            // background and dialog, and the text is cleared again below.
            ShowNextDialogText();
            m_dialogText.text = String.Empty;
            m_rewards.SetActive(true);

            // Awake checks this flag and skips setup once it is set.
            Player.TutorialProgress.Finished = true;
            // The rewards fly one after another. Example: with a 0.5 s delay and a 1 s flight, the
            // scene loads after 3 × 1.5 + 0.5 = 5 seconds.
            yield return IAnimateReward(GetRewardObject("Coin"), Currencies.I.Coins, rewards.coins, m_coinTextX);
            yield return IAnimateReward(GetRewardObject("Metal"), Currencies.I.Metal, rewards.metal, m_metalTextX);
            yield return IAnimateReward(GetRewardObject("Diamond"), Currencies.I.Diamonds, rewards.diamonds, m_diamondTextX);

            yield return new WaitForSeconds(m_rewardShowDelay);
            Destroy(TutorialManager.I.gameObject);
            SceneManager.LoadScene("Base");
        }

        public void ShowImages()
        {
            m_backgroundImage.enabled = true;
            m_dialogObject.SetActive(true);
        }

        /// <summary>
        /// Also disables the dialog button, which ShowImages does not re-enable; ActivateDialog
        /// does.
        /// </summary>
        public void HideImages()
        {
            m_backgroundImage.enabled = false;
            m_dialogObject.SetActive(false);
            m_dialogButton.enabled = false;
        }

        /// <summary>
        /// Example: at step 12 this moves to 13, then DialogAction moves to 14 and posts 14, so the
        /// step-13 Next is never run.
        /// </summary>
        public void HideImagesAndIncrementStep()
        {
            HideImages();
            ++Player.TutorialProgress.Step;
        }

        public void ActivateDialog()
        {
            ShowNextDialogText();
            m_dialogButton.enabled = true;
        }

        private void FirstRace()
        {
            TutorialManager.I.CurrentMatch = 1;
            NavbarRaceButton.I.gameObject.SetActive(true);
            HideImages();
            HighlightPlayButton();
        }

        private void SecondRace()
        {
            StartCoroutine(ISecondRace());
        }

        /// <summary>
        /// The delayed HighlightRace sees the already incremented step 12 and shows key 13, the
        /// second-race text.
        /// </summary>
        private IEnumerator ISecondRace()
        {
            TutorialManager.I.CurrentMatch = 2;
            yield return new WaitForSeconds(3.0f);
            HighlightRace();
        }

        private void ThirdRace()
        {
            StartCoroutine(IThirdRace());
        }

        private IEnumerator IThirdRace()
        {
            TutorialManager.I.CurrentMatch = 3;
            yield return new WaitForSeconds(3.0f);
            HighlightRace();
        }

        /// <summary>
        /// An empty name returns without a request, leaving the dialog button as it was. Success
        /// continues in SendNameToOurServer and failure in DisplayNameRejected.
        /// </summary>
        private void SendDisplayName()
        {
            var name = m_nameField.text;
            if (string.IsNullOrEmpty(name)) return;

            m_loadingSpinner.SetActive(true);
            // A tap on the dialog that ends the edit has sent the name, so its click must not send
            // it again, even when the answer comes before the finger lifts.
            m_dialogButton.enabled = false;
            PlayFabManager.SendDisplayName(name, SendNameToOurServer, DisplayNameRejected);
        }

        private void SendNameToOurServer()
        {
            StartCoroutine(ISendNameToOurServer());
        }

        /// <summary>
        /// Advances the step from 33 to 34 here rather than through DialogAction, then
        /// HighlightProfile hides the name field.
        /// </summary>
        private IEnumerator ISendNameToOurServer()
        {
            UnityWebRequest request = Server.Server.Post("ftue/update-display-name", new EmptyBody());
            yield return request.SendWebRequest();
            var response = Server.Server.ParseResponse<UsernameRefreshResponse>(request);
            Player.Name = response.username;
            Player.TutorialProgress.Step++;

            m_loadingSpinner.SetActive(false);
            HighlightProfile();
        }

        private struct UsernameRefreshResponse
        {
            public string username;
        }

        /// <summary>
        /// For a taken, profane or invalid name the dialog button stays disabled; editing the field
        /// enables it again through the value-changed listener.
        /// </summary>
        private void DisplayNameRejected(PlayFabError error)
        {
            m_loadingSpinner.SetActive(false);
            if (error.Error == PlayFabErrorCode.NameNotAvailable ||
                error.Error == PlayFabErrorCode.UsernameNotAvailable)
            {
                m_dialogText.text = Localizations.I.Translate("TUTORIAL_NAME_NOT_AVAILABLE");
            }
            else if (error.Error == PlayFabErrorCode.ProfaneDisplayName)
            {
                m_dialogText.text = Localizations.I.Translate("TUTORIAL_NAME_PROFANITY");
            }
            else if (error.Error == PlayFabErrorCode.InvalidParams)
            {
                m_dialogText.text = Localizations.I.Translate("TUTORIAL_NAME_INVALID");
            }
            else
            {
                m_dialogText.text = error.ToString();
                // The call failed, so the dialog may send the same name again.
                m_dialogButton.enabled = true;
            }
        }

        /// <summary>
        /// Example: an offset of 100 gives y = 960 − 100 = 860, with x taken from the serialized
        /// field of that currency.
        /// </summary>
        private Vector2 GetCurrencyTextPosition(int x)
        {
            float y = (REFERENCE_SCREEN_HEIGHT / 2) - m_currencyTextYOffset;
            return new Vector2(x, y);
        }

        /// <summary>
        /// Waits, then moves the reward towards its counter with a cubic ease-in and waits the same
        /// flight time before destroying it.
        /// </summary>
        private IEnumerator IAnimateReward(RectTransform reward, Currencies.Currency currency, int amount, int targetX)
        {
            yield return new WaitForSeconds(m_rewardShowDelay);
            LeanTween.move(reward, GetCurrencyTextPosition(targetX), m_rewardFlyDuration)
                .setEase(LeanTweenType.easeInCubic);
            yield return new WaitForSeconds(m_rewardFlyDuration);
            Destroy(reward.gameObject);
            // The balance changes only after the reward arrives, so the counter updates when the
            // flight ends.
            currency.ChangeBalance(amount);
        }

        private RectTransform GetRewardObject(string name)
        {
            // Finds a direct child of m_rewards by name; the cast assumes it is a UI element with
            // a RectTransform.
            return (RectTransform) m_rewards.transform.Find(name);
        }

        /// <summary>
        /// Posts the step and disposes the request without reading the response.
        /// </summary>
        private IEnumerator ISendProgress(int step)
        {
            UnityWebRequest request = Server.Server.Post("ftue/update-progress", new Body<int>(step));
            yield return request.SendWebRequest();
            Server.Server.DisposeRequest(request);
        }
    }
}
