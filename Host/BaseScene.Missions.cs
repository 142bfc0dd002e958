// The Base scene's mission pieces, built in code as the scene file would hold them: the missions
// button with its panel of mission cards (and the Missions object that fills it), the mission card prefab, the
// mission window (car choice with its confirm prompt, the booked car, the reward brackets, the claim panel) and
// the screen where a reward without a box flies into the currency bar. A box reward opens through the shop
// area's opening screens (OverlayCanvas/LootboxCurrencyGain, then LootboxCar). Mission pictures are missing
// art: the sprite lists are empty.
using Base.UI;
using Shared.Cars;
using UI.Visuals;
using UnityEngine;
using UnityEngine.UI;
using CarTile = Base.UI.CarList.Car;
using MissionList = Shared.Logic.Missions;

namespace Host
{
    public static partial class BaseScene
    {
        static partial void Missions()
        {
            var window = MissionWindow();

            // The button opens and closes the panel; the Missions object, always active, fills the panel with cards.
            var panel = Child(Content, "MissionsPanel", false);
            var cards = Child(panel, "Cards");
            var button = Button(Content, "MissionsButton", null);
            var missionsButton = button.gameObject.AddComponent<MissionsButton>();
            button.onClick.AddListener(missionsButton.ToggleMissions);
            Wiring.Set(missionsButton, "m_missionsPanel", panel);
            Wiring.Set(missionsButton, "m_timerText", Text(button.gameObject, "Timer"));

            var missions = Wiring.Add<MissionList>(Canvas, "Missions");
            Wiring.Set(missions, "m_missionCardPrefab", MissionCardPrefab());
            Wiring.Set(missions, "m_missionCardContent", cards.transform);
        }

        private static MissionCard MissionCardPrefab()
        {
            var button = Button(Prefabs, "MissionCard", null);
            var card = button.gameObject.AddComponent<MissionCard>();
            button.onClick.AddListener(card.Open);
            Wiring.Set(card, "m_image", Wiring.Add<Image>(card.gameObject, "Image"));
            Wiring.Set(card, "m_nameText", Text(card.gameObject, "Name"));
            Wiring.Set(card, "m_timerText", Text(card.gameObject, "Timer"));
            Wiring.Set(card, "m_statusText", Text(card.gameObject, "Status"));
            return card;
        }

        /// <summary>Canvas/Content/MissionWindow, saved inactive: a card opens it on its mission.</summary>
        private static MissionWindow MissionWindow()
        {
            var go = Child(Content, "MissionWindow", false);
            var window = go.AddComponent<MissionWindow>();
            Wiring.Set(window, "m_openingScreen", Overlay.transform.Find("LootboxCurrencyGain").GetComponent<LootboxCurrencyGain>());
            Wiring.Set(window, "m_openingScreenWithoutBox", CurrencyGainScreen());
            Wiring.Set(window, "m_headerText", Text(go, "Header"));
            Wiring.Set(window, "m_missionImage", Wiring.Add<Image>(go, "MissionImage"));
            Wiring.Set(window, "m_surfaceText", Text(go, "Surface"));
            Wiring.Set(window, "m_timerText", Text(go, "Timer"));
            Wiring.Set(window, "m_standingText", Text(go, "Standing"));

            // One row per reward bracket, stacked by the row's height.
            var rewards = Child(go, "Rewards");
            Wiring.Set(window, "m_rewardContent", (RectTransform)rewards.transform);
            var row = Prefab("MissionWindowReward").AddComponent<MissionWindowReward>();
            ((RectTransform)row.transform).sizeDelta = new Vector2(0, 80);
            Wiring.Set(row, "m_positionText", Text(row.gameObject, "Position"));
            Wiring.Set(row, "m_rewardText", Text(row.gameObject, "Reward"));
            Wiring.Set(window, "m_rewardPrefab", row);

            // Choosing the car: the window puts the car list first in this panel.
            var selection = Child(go, "CarSelectionPanel", false);
            Wiring.Set(window, "m_carSelectionPanel", selection);
            Wiring.Set(window, "m_carSelectionText", Text(selection, "Header"));
            Wiring.Set(window, "m_sendCarText", Text(Button(selection, "SendCar", window.OpenConfirmPrompt).gameObject, "Text"));
            Wiring.Set(window, "m_carListPrefab", GarageCarListPrefab);
            Wiring.Set(window, "m_carListTopMargin", 40);
            Wiring.Set(window, "m_carListBottomMargin", 200);
            Wiring.Set(window, "m_carSprites", ScriptableObject.CreateInstance<CarSprites>());

            var prompt = Child(go, "ConfirmPrompt", false);
            Wiring.Set(window, "m_carSelectionConfirmPrompt", prompt);
            Wiring.Set(window, "m_confirmPromptText", Text(prompt, "Text"));
            Button(prompt, "Yes", window.JoinMission);
            Button(prompt, "No", window.CloseConfirmPrompt);

            // The car booked into the mission.
            var selected = Child(go, "SelectedCarPanel", false);
            Wiring.Set(window, "m_selectedCarPanel", selected);
            Wiring.Set(window, "m_selectedCarText", Text(selected, "Header"));
            var tile = Object.Instantiate(CarTilePrefab, selected.transform);
            tile.name = "Car";
            Wiring.Set(window, "m_selectedCarObject", tile);

            // After the end: the reward of the standing, and the claim.
            var collection = Child(go, "RewardCollectionPanel", false);
            Wiring.Set(window, "m_rewardCollectionPanel", collection);
            var claim = Child(collection, "ClaimRewardPanel");
            Wiring.Set(window, "m_claimRewardPanel", claim);
            Wiring.Set(window, "m_claimRewardText", Text(claim, "Text"));
            Button(claim, "Claim", window.ClaimRewards);
            Wiring.Set(window, "m_showRewardPanel", Child(collection, "ShowRewardPanel", false));

            Wiring.Set(window, "m_closeButtonText", Text(Button(go, "Close", window.Close).gameObject, "Text"));
            return window;
        }

        /// <summary>
        /// OverlayCanvas/CurrencyGainWithoutBox, saved inactive, outside the mission window (which closes as it
        /// opens this): the bracket's box opens, the coins, metal and diamonds fly into its own currency bar, then
        /// the car from the reward shows on the shop area's LootboxCar screen, or the close button.
        /// </summary>
        private static CurrencyGainWithoutBox CurrencyGainScreen()
        {
            var boxScreen = Overlay.transform.Find("LootboxCurrencyGain").GetComponent<LootboxCurrencyGain>();
            var gain = Child(Overlay, "CurrencyGainWithoutBox", false).AddComponent<CurrencyGainWithoutBox>();
            Wiring.Set(gain, "m_currencyBarPrefab", Prefabs.transform.Find("CurrencyBar").GetComponent<CurrencyBar>());
            Wiring.Set(gain, "m_lootboxImage", Wiring.Add<Image>(gain.gameObject, "Lootbox"));
            // The box pictures of the mission brackets, as the box opening screen has them.
            Wiring.Set(gain, "m_lootboxSprites", typeof(LootboxCurrencyGain).GetField("m_lootboxSprites",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(boxScreen));
            RewardTimings(gain);
            Wiring.Set(gain, "m_nextScreen", Overlay.transform.Find("LootboxCar").GetComponent<LootboxCar>());
            var close = Button(gain.gameObject, "Close", gain.Close);
            Wiring.Set(gain, "m_closeButton", close.gameObject);
            Wiring.Set(gain, "m_closeButtonLabel", Text(close.gameObject, "Text"));
            return gain;
        }
    }
}
