// The Base scene's race pieces: the navigation bar's race button (it looks for an opponent at the start), the
// pre-race screen with its car list (the garage's, see BaseScene.Garage.cs), the race result screen with the
// new league window and the loot dialogs, and, on the pre-race screen, the AutoPlay switch (a developer's
// switch for the next race, not the game's).
using System.Collections.Generic;
using System.Reflection;
using Base.UI;
using Base.UI.Dialogs;
using Shared.Cars;
using Shared.UI;
using UnityEngine;
using UnityEngine.UI;
using CarList = Base.UI.CarList.CarList;

namespace Host
{
    public static partial class BaseScene
    {
        /// <summary>
        /// Builds the pre-race screen, the play window and the navigation bar's race button, then
        /// the result screen, which gets the same league sprite asset passed in, so every screen
        /// built here reads one shared list.
        /// </summary>
        static partial void Race()
        {
            // The new league window plays its sound through the Base scene's sound player.
            if (!Object.FindObjectOfType<Base.Audio.SoundFX>()) Wiring.Fill(new GameObject("SoundFX").AddComponent<Base.Audio.SoundFX>());

            var leagueSprites = ScriptableObject.CreateInstance<LeagueSprites>();
            // The asset gets five blank sprites and is handed to the pre-race screen here and to
            // the result screen and its new league window below.
            for (int i = 0; i < 5; i++) leagueSprites.sprites.Add(Blank());
            // Left empty here, whereas LootboxCarScreen fills its own CarSprites with one named
            // blank per model.
            var carSprites = ScriptableObject.CreateInstance<CarSprites>();

            var prerace = Child(Content, "PreraceScreen", false).AddComponent<PreraceScreen>();
            var go = prerace.gameObject;
            Wiring.Set(prerace, "m_headerText", Text(go, "Header"));
            Wiring.Set(prerace, "m_enemyNameText", Text(go, "Opponent"));
            Wiring.Set(prerace, "m_enemyCarText", Text(go, "OpponentCar"));
            Wiring.Set(prerace, "m_enemyCarImage", Wiring.Add<Image>(go, "OpponentCarImage"));
            Wiring.Set(prerace, "m_enemyLeagueImage", Wiring.Add<Image>(go, "OpponentLeague"));
            Wiring.Set(prerace, "m_rewardText", Text(go, "Reward"));
            Wiring.Set(prerace, "m_carSprites", carSprites);
            Wiring.Set(prerace, "m_leagueSprites", leagueSprites);
            Wiring.Set(prerace, "m_carListPrefab", PreraceCarListPrefab());
            Wiring.Set(prerace, "m_carListArea", (RectTransform)Child(go, "Cars").transform);
            // The button is made with StartRace as its click action and then stored too, so the
            // screen can reach both it and its "Text" child label.
            var start = Button(go, "StartButton", prerace.StartRace);
            Wiring.Set(prerace, "m_startButton", start);
            Wiring.Set(prerace, "m_startButtonLabel", Text(start.gameObject, "Text"));
            // The close button is stored as its GameObject, not as the Button component.
            Wiring.Set(prerace, "m_closeButton", Button(go, "Close", prerace.Close).gameObject);
            var autoPlay = Wiring.Add<Toggle>(go, "AutoPlay");
            // Setting the value without notify copies the game's current flag into the toggle
            // without firing the listener; after that, each change the player makes is written
            // straight back. The global:: prefix is needed because inside BaseScene the name Race
            // resolves to the Race method, not the Race namespace.
            autoPlay.SetIsOnWithoutNotify(global::Race.Race.Game.AutoPlay);
            autoPlay.onValueChanged.AddListener(on => global::Race.Race.Game.AutoPlay = on);

            var playWindow = Child(Content, "PlayWindow", false).AddComponent<PlayWindow>();
            // The button gets no action at creation because its click handler belongs to the
            // NavbarRaceButton, which can only be added once the button's object exists.
            var raceButton = Button(Buttons, "RaceButton", null);
            var navbar = raceButton.gameObject.AddComponent<NavbarRaceButton>();
            raceButton.onClick.AddListener(navbar.ShowWindow);
            Wiring.Set(navbar, "m_preraceScreen", prerace);
            Wiring.Set(navbar, "m_playWindow", playWindow);
            // The background is the Image already on the button's own object, and the icon is a
            // new child Image.
            Wiring.Set(navbar, "m_buttonBackground", raceButton.GetComponent<Image>());
            Wiring.Set(navbar, "m_buttonImage", Wiring.Add<Image>(raceButton.gameObject, "Icon"));
            // Both background sprites are blank, so the selected and unselected states look the
            // same.
            Wiring.Set(navbar, "m_buttonBackgroundSprite", Blank());
            Wiring.Set(navbar, "m_buttonBackgroundSelectedSprite", Blank());

            RaceResultScreen(leagueSprites);
        }

        /// <summary>Canvas/Content/RaceResultScreen, where the race's result sender finds it; saved inactive.</summary>
        private static void RaceResultScreen(LeagueSprites leagueSprites)
        {
            var screen = Child(Content, "RaceResultScreen", false).AddComponent<RaceResultScreen>();
            // The whole result panel is the button, so a tap anywhere on it calls Continue.
            var panel = Button(screen.gameObject, "ResultPanel", screen.Continue, false);
            Wiring.Set(screen, "m_resultPanel", panel.gameObject);
            Wiring.Set(screen, "m_headerText", Text(panel.gameObject, "Header"));
            Wiring.Set(screen, "m_ratingText", Text(panel.gameObject, "Rating"));
            Wiring.Set(screen, "m_leagueText", Text(panel.gameObject, "League"));
            Wiring.Set(screen, "m_leagueImage", Wiring.Add<Image>(panel.gameObject, "LeagueImage"));
            Wiring.Set(screen, "m_continueText", Text(panel.gameObject, "Continue"));
            Wiring.Set(screen, "m_leagueSprites", leagueSprites);

            // The new league window is itself a button under the result screen, and a tap anywhere
            // on it closes it.
            var newLeague = Button(screen.gameObject, "NewLeagueWindow", null, false).gameObject.AddComponent<NewLeagueWindow>();
            newLeague.GetComponent<Button>().onClick.AddListener(newLeague.Close);
            Wiring.Set(newLeague, "m_headerText", Text(newLeague.gameObject, "Header"));
            Wiring.Set(newLeague, "m_leagueText", Text(newLeague.gameObject, "League"));
            Wiring.Set(newLeague, "m_continueText", Text(newLeague.gameObject, "Continue"));
            Wiring.Set(newLeague, "m_leagueImage", Wiring.Add<Image>(newLeague.gameObject, "LeagueImage"));
            Wiring.Set(newLeague, "m_leagueSprites", leagueSprites);
            // The fireworks are passed as a plain child GameObject.
            Wiring.Set(newLeague, "m_fireworksParticles", Child(newLeague.gameObject, "Fireworks", false));
            Wiring.Set(screen, "m_newLeagueWindow", newLeague);

            var lootboxDialog = Button(screen.gameObject, "LootboxDialog", null, false).gameObject.AddComponent<Lootbox>();
            lootboxDialog.GetComponent<Button>().onClick.AddListener(lootboxDialog.Hide);
            var lootboxSprites = ScriptableObject.CreateInstance<LootboxSprites>();
            // The private list is set through reflection and holds one sprite set with only an
            // Icon and no opening frames, unlike the four framed sets that LootboxArt builds for
            // the warehouse and the shop.
            typeof(LootboxSprites).GetField("m_lootboxes", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(lootboxSprites, new List<LootboxSprites.LootboxSpriteSet> { new LootboxSprites.LootboxSpriteSet { Icon = Blank() } });
            Wiring.Set(lootboxDialog, "m_lootboxSprites", lootboxSprites);
            Wiring.Set(lootboxDialog, "m_lootboxImage", Wiring.Add<Image>(lootboxDialog.gameObject, "Image"));
            Wiring.Set(lootboxDialog, "m_heading", Text(lootboxDialog.gameObject, "Heading"));
            Wiring.Set(lootboxDialog, "m_boxNameLabel", Text(lootboxDialog.gameObject, "Name"));
            Wiring.Set(screen, "m_lootboxDialog", lootboxDialog);

            var lootDialog = Button(screen.gameObject, "LootDialog", null, false).gameObject.AddComponent<Loot>();
            lootDialog.GetComponent<Button>().onClick.AddListener(lootDialog.Hide);
            Wiring.Set(lootDialog, "m_text", Text(lootDialog.gameObject, "Text"));
            // The loot dialog keeps a reference to the lootbox dialog, so both the screen and the
            // loot dialog reach the same instance.
            Wiring.Set(lootDialog, "m_lootboxDialog", lootboxDialog);
            Wiring.Set(screen, "m_lootDialog", lootDialog);
        }

        /// <summary>The pre-race car list: the garage's list, its tiles greyed out while their car can't race.</summary>
        private static CarList PreraceCarListPrefab()
        {
            // The tile and the list are copies made under Prefabs, so the garage's own tile and
            // list prefabs keep their settings. Only the copied tile has m_preRaceCar set, and
            // only the copied list points at that tile.
            var tile = Object.Instantiate(CarTilePrefab, Prefabs.transform);
            tile.name = "PreraceCar";
            Wiring.Set(tile, "m_preRaceCar", true);
            var list = Object.Instantiate(GarageCarListPrefab, Prefabs.transform);
            list.name = "PreraceCarList";
            Wiring.Set(list, "m_carPrefab", tile);
            return list;
        }
    }
}
