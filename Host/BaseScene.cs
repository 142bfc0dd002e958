// The Base scene, built in code with the game's own components as Unity's scene file would hold them: the
// camera, the map (lots, buildings, the ground that takes drags), the canvas with the building windows, the
// overlay canvas with the currency bar, and the prefabs, kept under an inactive holder. Later areas add their
// windows in their own files (BaseScene.Construction.cs, .Garage.cs ...) by implementing one partial method.
using System;
using Base.Buildings;
using Base.Input;
using Base.UI;
using Base.UI.Dialogs;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    public static partial class BaseScene
    {
        /// <summary>The lots, named as the tutorial finds them, at their positions on the map (whole units).</summary>
        public static readonly (string Name, Vector2 Position)[] LotPositions =
        {
            ("HQLot", new Vector2(0, 0)), ("Lot_2", new Vector2(3, 2)), ("Lot_3", new Vector2(-3, 2)),
            ("Lot_4", new Vector2(3, -2)), ("Lot_5", new Vector2(-3, -2)), ("Lot_6", new Vector2(0, 4)),
            ("Lot_7", new Vector2(0, -4)), ("Lot_8", new Vector2(6, 0)), ("Lot_9", new Vector2(-6, 0)),
            ("Lot_10", new Vector2(6, 4)), ("Lot_11", new Vector2(-6, -4)),
        };

        // What the core made, for the area builders that run after it.
        /// <summary>The inactive holder of the prefabs.</summary>
        public static GameObject Prefabs { get; private set; }
        public static GameObject Map { get; private set; }
        public static Buildings Buildings { get; private set; }
        /// <summary>The object tagged "Canvas"; its child Content is where the full-screen windows go.</summary>
        public static GameObject Canvas { get; private set; }
        public static GameObject Content { get; private set; }
        public static BuildingMenuWindows Windows { get; private set; }
        /// <summary>The object tagged "OverlayCanvas"; its child Buttons is the navigation bar.</summary>
        public static GameObject Overlay { get; private set; }
        public static GameObject Buttons { get; private set; }

        public static void Build()
        {
            new GameObject("EventSystem").AddComponent<EventSystem>();
            var camera = new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            camera.orthographic = true;
            camera.orthographicSize = 5;
            camera.transform.position = new Vector3(0, 0, -10);

            Prefabs = new GameObject("Prefabs");
            Prefabs.SetActive(false);

            BuildMap();
            BuildCanvas();
            BuildOverlay();

            Construction();
            Garage();
            Shop();
            Missions();
            Profile();
            Race();
            Tutorial();
        }

        // The areas, each in its own file.
        static partial void Construction();
        static partial void Garage();
        static partial void Shop();
        static partial void Missions();
        static partial void Profile();
        static partial void Race();
        static partial void Tutorial();

        // ---- helpers for every area ----

        /// <summary>A UI child object (with a RectTransform).</summary>
        public static GameObject Child(GameObject parent, string name, bool active = true)
        {
            var go = Wiring.Add<RectTransform>(parent, name).gameObject;
            go.SetActive(active);
            return go;
        }

        public static TextMeshProUGUI Text(GameObject parent, string name) => Wiring.Add<TextMeshProUGUI>(parent, name);

        public static Button Button(GameObject parent, string name, UnityAction onClick, bool active = true)
        {
            var button = Wiring.Add<Image>(parent, name).gameObject.AddComponent<Button>();
            if (onClick != null) button.onClick.AddListener(onClick);
            button.gameObject.SetActive(active);
            return button;
        }

        /// <summary>A loading spinner, saved hidden: a graphic stretched over its parent, so that, shown, it catches the taps on what it lies over.</summary>
        public static GameObject Spinner(GameObject parent)
        {
            var rect = Wiring.Add<Image>(parent, "LoadingSpinner").rectTransform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            rect.gameObject.SetActive(false);
            return rect.gameObject;
        }

        /// <summary>Missing art: a blank sprite.</summary>
        public static Sprite Blank() => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));

        /// <summary>A prefab's root under the inactive holder, itself active or not as it is saved.</summary>
        public static GameObject Prefab(string name, bool active = true) => Child(Prefabs, name, active);

        // ---- the map ----

        private static void BuildMap()
        {
            Map = new GameObject("Map");
            Map.AddComponent<RectTransform>();

            var lots = Child(Map, "Lots");
            lots.AddComponent<Lots>();
            foreach (var (name, position) in LotPositions)
            {
                var lot = Lot(lots, name);
                lot.transform.localPosition = position;
            }

            Buildings = Child(Map, "Buildings").AddComponent<Buildings>();
            Wiring.Set(Buildings, "m_headquartersPrefab", BuildingPrefab<Headquarters>());
            Wiring.Set(Buildings, "m_garagePrefab", BuildingPrefab<Garage>());
            Wiring.Set(Buildings, "m_factoryPrefab", BuildingPrefab<Factory>());
            Wiring.Set(Buildings, "m_pitStopPrefab", BuildingPrefab<PitStop>());
            Wiring.Set(Buildings, "m_raceControlPrefab", BuildingPrefab<RaceControl>());
            Wiring.Set(Buildings, "m_researchLabPrefab", BuildingPrefab<ResearchLab>());
            Wiring.Set(Buildings, "m_vaultPrefab", BuildingPrefab<Vault>());
            Wiring.Set(Buildings, "m_warehousePrefab", BuildingPrefab<Warehouse>());
            Wiring.Set(Buildings, "m_prOfficePrefab", BuildingPrefab<PROffice>());
            Wiring.Set(Buildings, "m_workshopPrefab", WorkshopPrefab());
            Wiring.Set(Buildings, "m_constructionYardPrefab", BuildingPrefab<ConstructionYard>());
            Buildings.ConstructionSitePrefab = ConstructionSitePrefab();
            Buildings.LotPrefab = Lot(Prefabs, "Lot");
            Buildings.NonVisitableBuildingMenuPrefab = MenuPrefab<BuildingMenu>("BuildingMenu");
            Buildings.VisitableBuildingMenuPrefab = MenuPrefab<VisitableBuildingMenu>("VisitableBuildingMenu");
            Buildings.LevelTextPrefab = Prefab("LevelText");
            Text(Buildings.LevelTextPrefab, "Text");
            Buildings.UpgradePanelPrefab = UpgradePanelPrefab();

            // The open ground behind the lots and buildings: it takes the drags and taps of the map. It is
            // made last, so its Start (the bounce box) runs after Buildings.Start has placed the buildings.
            var ground = Wiring.Add<Image>(Map, "Ground");
            ground.transform.SetAsFirstSibling();
            ((RectTransform)ground.transform).sizeDelta = new Vector2(24, 30);
            var input = ground.gameObject.AddComponent<MapInput>();
            Wiring.Set(input, "m_buildings", lots.transform);
            Wiring.Set(input, "m_minPanSpeed", 4f);
            Wiring.Set(input, "m_maxPanSpeed", 8f);
            Wiring.Set(input, "m_zoomSpeed", 1f);
        }

        private static GameObject Lot(GameObject parent, string name)
        {
            var lot = Wiring.Add<Image>(parent, name);
            lot.sprite = Blank();
            lot.gameObject.AddComponent<Lot>();
            return lot.gameObject;
        }

        private static GameObject BuildingPrefab<T>() where T : Building => BuildingPrefab<T>(typeof(T).Name);

        private static GameObject BuildingPrefab<T>(string name) where T : Building
        {
            var go = Prefab(name);
            ((RectTransform)go.transform).sizeDelta = new Vector2(2, 2);
            go.AddComponent<Image>().sprite = Blank();
            var building = go.AddComponent<T>();
            Wiring.Set(building, "m_levelTextOffset", new Vector2(0, -1));
            go.AddComponent<Button>().onClick.AddListener(building.Select);
            return go;
        }

        private static GameObject WorkshopPrefab()
        {
            var go = BuildingPrefab<Workshop>("Workshop");
            var workshop = go.GetComponent<Workshop>();
            var countdown = Child(go, "CarUpgradeCountdown", false).AddComponent<CarUpgradeCountdown>();
            Wiring.Fill(countdown);
            Wiring.Set(workshop, "m_carUpgradeCountdown", countdown);
            Wiring.Set(workshop, "m_workingSparks", Child(go, "WorkingSparks", false));
            Wiring.Set(workshop, "m_workingSprite", Blank());
            Wiring.Set(workshop, "m_notWorkingSprite", go.GetComponent<Image>().sprite);
            return go;
        }

        /// <summary>Saved inactive, so a menu wakes (and raises Opened) only when its building is selected.</summary>
        private static GameObject MenuPrefab<T>(string name) where T : BuildingMenu
        {
            var go = Prefab(name, false);
            var menu = go.AddComponent<T>();
            Wiring.Set(menu, "m_buildingInfoText", Text(go, "Text"));
            Button(go, "Info", menu.Info);
            menu.UpgradeButton = Button(go, "Upgrade", menu.Upgrade).transform;
            if (menu is VisitableBuildingMenu visitable) Button(go, "Visit", visitable.Visit);
            return go;
        }

        /// <summary>The countdown over an upgrading building; saved inactive, its menu (header, rush, cancel) closed.</summary>
        private static GameObject UpgradePanelPrefab()
        {
            var go = Prefab("UpgradePanel", false);
            var countdown = go.AddComponent<BuildCountdown>();
            Wiring.Set(countdown, "m_upgradeTimeText", Text(go, "Time"));
            var header = Child(go, "HeaderPanel", false);
            Wiring.Set(countdown, "m_headerPanel", header);
            Wiring.Set(countdown, "m_headerText", Text(header, "Header"));
            var rush = Button(go, "Rush", null, false);
            Wiring.Set(countdown, "m_rushButton", rush);
            Wiring.Set(countdown, "m_rushText", Text(rush.gameObject, "Text"));
            Wiring.Set(countdown, "m_rushCostText", Text(rush.gameObject, "Cost"));
            Wiring.Set(countdown, "m_cancelButton", Button(go, "Cancel", null, false));
            return go;
        }

        private static GameObject ConstructionSitePrefab()
        {
            var go = Prefab("ConstructionSite");
            var site = go.AddComponent<ConstructionSite>();
            var switchImage = Button(go, "SwitchButton", site.SwitchMenu).GetComponent<Image>();
            switchImage.sprite = Blank();
            Wiring.Set(site, "m_switchButtonImage", switchImage);
            Wiring.Set(site, "m_buildTimeText", Text(go, "Time"));
            var menu = Child(go, "MenuPanel", false);
            Wiring.Set(site, "m_menuPanel", menu);
            Wiring.Set(site, "m_headerText", Text(menu, "Header"));
            var buttons = Child(go, "Buttons", false);
            Wiring.Set(site, "m_buttons", buttons);
            var rush = Button(buttons, "Rush", site.RushBuild);
            Wiring.Set(site, "m_rushText", Text(rush.gameObject, "Text"));
            Wiring.Set(site, "m_rushCostText", Text(rush.gameObject, "Cost"));
            Button(buttons, "Cancel", site.CancelBuild);
            return go;
        }

        // ---- the canvas: building windows ----

        private static void BuildCanvas()
        {
            Canvas = new GameObject("Canvas") { tag = "Canvas" };
            Canvas.AddComponent<Canvas>();
            Content = Child(Canvas, "Content");

            Windows = Wiring.Add<BuildingMenuWindows>(Canvas, "BuildingMenuWindows");
            var info = Child(Windows.gameObject, "InfoWindow", false).AddComponent<InfoWindow>();
            Wiring.Set(info, "m_headerText", Text(info.gameObject, "Header"));
            Wiring.Set(info, "m_levelText", Text(info.gameObject, "Level"));
            Wiring.Set(info, "m_descriptionText", Text(info.gameObject, "Description"));
            Wiring.Set(info, "m_statsText", Text(info.gameObject, "Stats"));
            Wiring.Set(info, "m_buildingImage", Wiring.Add<Image>(info.gameObject, "Picture"));
            Button(info.gameObject, "Close", info.Close);
            Wiring.Set(Windows, "m_infoWindow", info);
        }

        // ---- the overlay canvas: navigation bar, currency bar, message box ----

        private static void BuildOverlay()
        {
            Overlay = new GameObject("OverlayCanvas") { tag = "OverlayCanvas" };
            Overlay.AddComponent<Canvas>();
            var overlay = Overlay.AddComponent<OverlayCanvas>();
            Buttons = Child(Overlay, "Buttons");
            ((RectTransform)Buttons.transform).sizeDelta = new Vector2(0, 200);
            Wiring.Set(overlay, "m_currencyBarPrefab", CurrencyBarPrefab());

            var box = Child(Overlay, "MessageBox", false).AddComponent<MessageBox>();
            Wiring.Set(box, "m_text", Text(box.gameObject, "Text"));
            var ok = Button(box.gameObject, "OK", box.Close);
            Wiring.Set(box, "m_okLabel", Text(ok.gameObject, "Text"));
        }

        private static GameObject CurrencyBarPrefab()
        {
            var go = Prefab("CurrencyBar");
            var bar = go.AddComponent<CurrencyBar>();
            Wiring.Set(bar, "m_coinsText", Text(go, "Coins"));
            Wiring.Set(bar, "m_coinsFillBar", Wiring.Add<Slider>(go, "CoinsBar"));
            Wiring.Set(bar, "m_metalText", Text(go, "Metal"));
            Wiring.Set(bar, "m_metalFillBar", Wiring.Add<Slider>(go, "MetalBar"));
            Wiring.Set(bar, "m_diamondsText", Text(go, "Diamonds"));
            Wiring.Set(bar, "m_attentionCue", Child(go, "AttentionCue", false));
            var buy = Button(go, "BuyButton", bar.OpenShop);
            Wiring.Set(bar, "m_buyButton", buy.gameObject);
            Wiring.Set(bar, "m_buyButtonComp", buy);
            return go;
        }
    }
}
