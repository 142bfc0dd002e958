// The Base scene's profile pieces: the navigation bar's base, profile and battle-log buttons (the last with the
// new-battles badge), the profile window, the battle log with its duel card prefab, the defence poller, the
// options button with its menu and the Facebook link, force-link and unlink dialogs, the debug menu button with
// its menu prefab, and the generic confirm prompt and maintenance message. Sprites are blank, but the navbar's
// two background sprites are named ("Normal", "Selected") so that `show` tells the selected button.
using System;
using System.Collections.Generic;
using System.Reflection;
using Base.Singletons;
using Base.UI;
using Base.UI.Dialogs;
using Base.UI.Dialogs.Facebook;
using Shared.Cars;
using Shared.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    public static partial class BaseScene
    {
        static partial void Profile()
        {
            var profileWindow = ProfileWindow();
            var battleLog = Child(Content, "BattleLogWindow", false).AddComponent<BattleLogWindow>();

            // The base button is saved inactive here only so that its Awake (which selects it) finds its parts.
            var baseButton = NavbarButton<NavbarBaseButton>("BaseButton", null);
            baseButton.gameObject.SetActive(true);
            var profileButton = NavbarButton<NavbarProfileButton>("ProfileButton", null);
            Wiring.Set(profileButton, "m_profileWindow", profileWindow);
            profileButton.gameObject.SetActive(true);
            var battleLogButton = NavbarButton<NavbarButton>("BattleLogButton", battleLog.gameObject);
            battleLogButton.gameObject.SetActive(true);
            var counter = Child(battleLogButton.gameObject, "BattleCounter", false).AddComponent<BattleCounter>();
            Wiring.Set(counter, "m_label", Text(counter.gameObject, "Label"));

            BattleLog(battleLog, counter);
            var poller = new GameObject("BattlePoller").AddComponent<BattlePoller>();
            Wiring.Set(poller, "m_battleCounter", counter);

            Options();
            var debugButton = Button(Overlay, "DebugMenuButton", null).gameObject.AddComponent<DebugMenuButton>();
            debugButton.GetComponent<Button>().onClick.AddListener(debugButton.OpenMenu);
            Wiring.Set(debugButton, "m_menuPrefab", DebugMenuPrefab());

            var confirm = Child(Content, "GenericConfirmPrompt", false).AddComponent<ConfirmPrompt>();
            Wiring.Set(confirm, "m_text", Text(confirm.gameObject, "Text"));
            Wiring.Set(confirm, "m_yesLabel", Text(Button(confirm.gameObject, "Yes", confirm.Accept).gameObject, "Text"));
            Wiring.Set(confirm, "m_noLabel", Text(Button(confirm.gameObject, "No", confirm.Decline).gameObject, "Text"));

            var maintenance = Child(Content, "MaintenanceMessage", false).AddComponent<MaintenanceMessage>();
            Wiring.Set(maintenance, "m_heading", Text(maintenance.gameObject, "Heading"));
            Wiring.Set(maintenance, "m_text", Text(maintenance.gameObject, "Text"));
            Wiring.Set(maintenance, "m_okLabel", Text(Button(maintenance.gameObject, "OK", maintenance.Close).gameObject, "Text"));
        }

        /// <summary>A navbar button, left inactive for its caller to finish: background, icon and the two background sprites.</summary>
        private static T NavbarButton<T>(string name, GameObject window) where T : NavbarButton
        {
            var button = Button(Buttons, name, null, false);
            var navbar = button.gameObject.AddComponent<T>();
            button.onClick.AddListener(navbar.ShowWindow);
            Wiring.Set(navbar, "m_window", window);
            Wiring.Set(navbar, "m_buttonBackground", button.GetComponent<Image>());
            Wiring.Set(navbar, "m_buttonImage", Wiring.Add<Image>(button.gameObject, "Icon"));
            var normal = Blank();
            normal.name = "Normal";
            var selected = Blank();
            selected.name = "Selected";
            Wiring.Set(navbar, "m_buttonBackgroundSprite", normal);
            Wiring.Set(navbar, "m_buttonBackgroundSelectedSprite", selected);
            button.GetComponent<Image>().sprite = normal;
            return navbar;
        }

        private static ProfileWindow ProfileWindow()
        {
            var window = Child(Content, "ProfileWindow", false).AddComponent<ProfileWindow>();
            var leagues = ScriptableObject.CreateInstance<LeagueSprites>();
            foreach (var league in Enum.GetNames(typeof(Shared.Logic.League)))
            {
                var sprite = Blank();
                sprite.name = league;
                leagues.sprites.Add(sprite);
            }
            Wiring.Set(window, "m_leagueSprites", leagues);
            // The lap rows go in the stats area, whose parent (the scroll content) is sized to it.
            var stats = Child(Child(window.gameObject, "Laps"), "Stats");
            Wiring.Set(window, "m_statsArea", (RectTransform)stats.transform);
            Wiring.Set(window, "m_statsBaseHeight", 40);
            Wiring.Set(window, "m_statsLineHeight", 30);
            Wiring.Set(window, "m_statsFontSize", 24);
            Wiring.Set(window, "m_statsHorizontalMargin", 20);
            Wiring.Set(window, "m_headerSize", new Vector2(300, 30));
            Wiring.Set(window, "m_valueSize", new Vector2(200, 30));
            Wiring.Fill(window);
            return window;
        }

        /// <summary>The battle log: two tabs (attacks, defences), each with its selected mark and a content list of duel cards.</summary>
        private static void BattleLog(BattleLogWindow window, BattleCounter counter)
        {
            var go = window.gameObject;
            Wiring.Set(window, "m_headerText", Text(go, "Header"));
            var attacksTab = Button(go, "AttacksTab", () => window.SelectDefences(false));
            var defencesTab = Button(go, "DefencesTab", () => window.SelectDefences(true));
            Wiring.Set(window, "m_attacksSelected", Wiring.Add<Image>(attacksTab.gameObject, "Selected"));
            Wiring.Set(window, "m_defencesSelected", Wiring.Add<Image>(defencesTab.gameObject, "Selected"));
            var attacks = Child(go, "Attacks");
            var defences = Child(go, "Defences");
            Wiring.Set(window, "m_attacks", attacks);
            Wiring.Set(window, "m_defences", defences);
            Wiring.Set(window, "m_attacksContent", (RectTransform)Child(attacks, "Content").transform);
            Wiring.Set(window, "m_defencesContent", (RectTransform)Child(defences, "Content").transform);
            Wiring.Set(window, "m_battleCounter", counter);
            Wiring.Set(window, "m_duelCardOffsetY", 10f);

            var card = Prefab("DuelCard").AddComponent<DuelCard>();
            ((RectTransform)card.transform).sizeDelta = new Vector2(600, 150);
            Wiring.Set(card, "m_enemyCarImage", Wiring.Add<Image>(card.gameObject, "EnemyCar"));
            Wiring.Set(card, "m_resultImage", Wiring.Add<Image>(card.gameObject, "ResultImage"));
            Wiring.Set(card, "m_winSprite", Blank());
            Wiring.Set(card, "m_lossSprite", Blank());
            // The car pictures, one per model, named after it.
            var carSprites = ScriptableObject.CreateInstance<CarSprites>();
            var pictures = new List<Sprite>();
            foreach (var model in Models.GetAll())
            {
                var sprite = Blank();
                sprite.name = model.Name;
                pictures.Add(sprite);
            }
            typeof(CarSprites).GetField("m_sprites", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(carSprites, pictures);
            Wiring.Set(card, "m_carSprites", carSprites);
            Wiring.Set(card, "m_enemyNameText", Text(card.gameObject, "EnemyName"));
            Wiring.Set(card, "m_resultText", Text(card.gameObject, "Result"));
            Wiring.Set(card, "m_dateText", Text(card.gameObject, "Date"));
            Wiring.Set(card, "m_rewardsText", Text(card.gameObject, "Rewards"));
            Wiring.Set(window, "m_duelCardPrefab", card);
        }

        /// <summary>The options button and its menu (saved hidden), which opens the Facebook link and unlink dialogs.</summary>
        private static void Options()
        {
            var linkDialog = Child(Overlay, "LinkAccount", false).AddComponent<LinkAccount>();
            var forceLinkDialog = Child(Overlay, "ForceLinkAccount", false).AddComponent<ForceLinkAccount>();
            var unlinkDialog = Child(Overlay, "UnlinkAccount", false).AddComponent<UnlinkAccount>();

            var menu = Child(Overlay, "OptionsMenu", false);
            Button(menu, "LinkFacebook", () => linkDialog.gameObject.SetActive(true));
            Button(menu, "UnlinkFacebook", () => unlinkDialog.gameObject.SetActive(true));
            Button(menu, "Close", () => menu.SetActive(false));

            // OptionsButton is internal to the game: its component and its OpenMenu are reached by name.
            var optionsButton = Button(Overlay, "OptionsButton", null);
            var options = optionsButton.gameObject.AddComponent(typeof(MenuWindow).Assembly.GetType("Base.UI.OptionsButton"));
            Wiring.Set(options, "m_optionsMenu", menu);
            optionsButton.onClick.AddListener((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), options, "OpenMenu"));

            var go = linkDialog.gameObject;
            Wiring.Set(linkDialog, "m_headerText", Text(go, "Header"));
            Wiring.Set(linkDialog, "m_description", Text(go, "Description"));
            Wiring.Set(linkDialog, "m_linkButtonLabel", Text(Button(go, "Link", linkDialog.Link).gameObject, "Text"));
            Button(go, "Close", linkDialog.CloseWindow);
            Wiring.Set(linkDialog, "m_forceLinkDialog", forceLinkDialog.gameObject);

            go = forceLinkDialog.gameObject;
            Wiring.Set(forceLinkDialog, "m_headerText", Text(go, "Header"));
            Wiring.Set(forceLinkDialog, "m_warning", Text(go, "Warning"));
            Wiring.Set(forceLinkDialog, "m_linkButtonLabel", Text(Button(go, "ForceLink", forceLinkDialog.ForceLink).gameObject, "Text"));
            Wiring.Set(forceLinkDialog, "m_cancelButtonLabel", Text(Button(go, "Cancel", forceLinkDialog.CloseWindow).gameObject, "Text"));

            go = unlinkDialog.gameObject;
            Wiring.Set(unlinkDialog, "m_headerText", Text(go, "Header"));
            Wiring.Set(unlinkDialog, "m_description", Text(go, "Description"));
            Wiring.Set(unlinkDialog, "m_unlinkButtonLabel", Text(Button(go, "Unlink", unlinkDialog.Unlink).gameObject, "Text"));
            Button(go, "Close", unlinkDialog.CloseWindow);
        }

        /// <summary>The debug menu, instantiated under the canvas; it carries its own close button (no close-button prefab).</summary>
        private static GameObject DebugMenuPrefab()
        {
            var menu = Prefab("DebugMenu").AddComponent<DebugMenu>();
            var go = menu.gameObject;
            Button(go, "ResetProgress", menu.ResetProgress);
            Button(go, "BecomeRich", menu.BecomeRich);
            Button(go, "GiveBox", menu.GiveBox);
            Button(go, "AlmostIncreaseLeague", menu.AlmostIncreaseLeague);
            Button(go, "GiveDuplicateCar", menu.GiveDuplicateCar);
            Button(go, "Close", menu.Close);
            return go;
        }
    }
}
