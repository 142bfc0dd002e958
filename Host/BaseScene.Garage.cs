// The garage area of the Base scene, built in code as the scene file would hold it: the
// car-tile and car-list prefabs, the garage's navbar button and window (car info panel, sell prompt, merge
// window and merge result), and the windows of the visitable buildings (workshop with its car panel,
// research lab). Car sprites are missing art: the sprite list is empty.
using System.Collections.Generic;
using Base.UI;
using Shared.Cars;
using UnityEngine;
using UnityEngine.UI;
using CarTile = Base.UI.CarList.Car;
using CarListWidget = Base.UI.CarList.CarList;

namespace Host
{
    public static partial class BaseScene
    {
        /// <summary>The garage's car-list prefab, for every window that lists the player's cars.</summary>
        public static CarListWidget GarageCarListPrefab { get; private set; }

        /// <summary>The car-tile prefab (CarList's cards, the merge screens' cars).</summary>
        public static CarTile CarTilePrefab { get; private set; }

        /// <summary>The car pictures (none: missing art).</summary>
        private static CarSprites s_carSprites;

        /// <summary>
        /// The order matters: the shared sprite asset comes first, then the tile prefab, then the
        /// list prefab, since BuildCarListPrefab reads both s_carSprites and CarTilePrefab. The
        /// garage and workshop windows in turn read GarageCarListPrefab.
        /// </summary>
        static partial void Garage()
        {
            // CarList sizes its cards by the width of the canvas that has the scaler.
            if (Canvas.GetComponent<CanvasScaler>() == null) Canvas.AddComponent<CanvasScaler>();
            // This one CarSprites instance goes to the car list, the info panel, both merge
            // screens and the workshop panel, so anything added to it shows in all of them.
            s_carSprites = ScriptableObject.CreateInstance<CarSprites>();
            CarTilePrefab = BuildCarTilePrefab();
            GarageCarListPrefab = BuildCarListPrefab();

            // Built before its navbar button, which is handed the window as m_window.
            var garage = BuildGarageWindow();
            // With a null action no listener is added yet; ShowWindow is added once the
            // NavbarGarageButton exists.
            var button = Button(Buttons, "GarageButton", null);
            var navbar = button.gameObject.AddComponent<NavbarGarageButton>();
            button.onClick.AddListener(navbar.ShowWindow);
            Wiring.Set(navbar, "m_window", garage);
            // The button's own Image serves as the background for the two background sprites
            // below.
            Wiring.Set(navbar, "m_buttonBackground", button.GetComponent<Image>());
            Wiring.Set(navbar, "m_buttonImage", Wiring.Add<Image>(button.gameObject, "Icon"));
            // Each Blank() call supplies its own sprite; unlike NavbarButton in
            // BaseScene.Profile.cs, neither sprite is given a name.
            Wiring.Set(navbar, "m_buttonBackgroundSprite", Blank());
            Wiring.Set(navbar, "m_buttonBackgroundSelectedSprite", Blank());

            // One holder under Content keeps each visitable building's window in a field.
            var windows = Wiring.Add<VisitableBuildingWindows>(Content, "VisitableBuildingWindows");
            Wiring.Set(windows, "m_workshopWindow", BuildWorkshopWindow(windows.gameObject));
            var lab = Child(windows.gameObject, "ResearchLabWindow", false).AddComponent<ResearchLabWindow>();
            Wiring.Set(lab, "m_headerText", Text(lab.gameObject, "Header"));
            Wiring.Set(lab, "m_upgradeChanceText", Text(lab.gameObject, "UpgradeChance"));
            Button(lab.gameObject, "Close", lab.Close);
            Wiring.Set(windows, "m_researchLabWindow", lab);

            // The workshop's car countdown as its prefab holds it: the rush (with its texts) and cancel
            // buttons closed until a tap on the workshop opens them.
            var countdown = Prefabs.transform.Find("Workshop/CarUpgradeCountdown");
            // Each Find needs the prefab's children under their old names, so running Garage a
            // second time throws here: the child is already renamed, Find returns null, and
            // setting name on null fails.
            countdown.Find("upgradeTimeText").name = "Time";
            var rush = countdown.Find("rushButton");
            rush.name = "Rush";
            rush.gameObject.SetActive(false);
            var rushText = countdown.Find("rushText");
            rushText.name = "Text";
            // With false as the second argument the text keeps its local position values rather
            // than its world position.
            rushText.SetParent(rush, false);
            var rushCost = countdown.Find("rushCostText");
            rushCost.name = "Cost";
            rushCost.SetParent(rush, false);
            var cancel = countdown.Find("cancelButton");
            cancel.name = "Cancel";
            cancel.gameObject.SetActive(false);
        }

        /// <summary>
        /// The root Image is added first, so the final GetComponent&lt;Image&gt;() can hand it over
        /// as m_backgroundImage.
        /// </summary>
        private static CarTile BuildCarTilePrefab()
        {
            var go = Prefab("Car");
            go.AddComponent<Image>();
            var tile = go.AddComponent<CarTile>();
            // The Button is added after the tile component so its click can call tile.OnTap.
            go.AddComponent<Button>().onClick.AddListener(tile.OnTap);
            Wiring.Set(tile, "m_image", Wiring.Add<Image>(go, "Image"));
            Wiring.Set(tile, "m_nameText", Text(go, "Name"));
            var rarity = Wiring.Add<Image>(go, "Rarity");
            Wiring.Set(tile, "m_rarityBackground", rarity);
            // The rarity letter is a child of the rarity image.
            Wiring.Set(tile, "m_rarityText", Text(rarity.gameObject, "Letter"));
            Wiring.Set(tile, "m_stars", Text(go, "Stars"));
            // m_durabilityImage is given a GameObject here, not an Image.
            Wiring.Set(tile, "m_durabilityImage", Child(go, "DurabilityIcon"));
            Wiring.Set(tile, "m_durabilityText", Text(go, "Durability"));
            // The defending mark sits on a button of its own (Car.DefendingButton).
            var defending = Button(go, "Defending", tile.MakeDefending);
            Wiring.Set(tile, "m_defendingImage", Wiring.Add<Image>(defending.gameObject, "Icon"));
            Wiring.Set(tile, "m_notDefendingColor", Color.grey);
            var selected = Wiring.Add<Image>(go, "Selected");
            // Only the Image component starts disabled; the Selected object itself stays active.
            selected.enabled = false;
            Wiring.Set(tile, "m_selectedImage", selected);
            // Deactivated is created with false, so it starts hidden.
            Wiring.Set(tile, "m_deactiveImage", Child(go, "Deactivated", false));
            Wiring.Set(tile, "m_evolveAnimationLength", 1f);
            // Only Car.SetColors, never called, reads these two.
            Wiring.Set(tile, "m_backgroundImage", go.GetComponent<Image>());
            Wiring.Set(tile, "m_bordersImage", Wiring.Add<Image>(go, "Borders"));
            return tile;
        }

        /// <summary>
        /// The anchors run from (0,0) to (1,1), so the list stretches over its parent.
        /// </summary>
        private static CarListWidget BuildCarListPrefab()
        {
            var go = Prefab("CarList");
            var rect = (RectTransform)go.transform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            var list = go.AddComponent<CarListWidget>();
            Wiring.Set(list, "m_content", (RectTransform)Child(go, "Content").transform);
            // 300 by 250 matches the car background size the merge screens use.
            Wiring.Set(list, "m_carSize", new Vector2(300, 250));
            Wiring.Set(list, "m_carDistance", new Vector2(30, 30));
            Wiring.Set(list, "m_carsPerRow", 3);
            // Needs CarTilePrefab, which must already be built when this runs.
            Wiring.Set(list, "m_carPrefab", CarTilePrefab);
            // An empty slot is a separate prefab holding only a Panel image.
            var empty = Prefab("EmptyCarSlot");
            Wiring.Add<Image>(empty, "Panel");
            Wiring.Set(list, "m_emptySlotPrefab", empty);
            Wiring.Set(list, "m_carSprites", s_carSprites);
            return list;
        }

        /// <summary>
        /// Returns the GameObject rather than the GarageWindow, because the navbar button stores
        /// the object as m_window.
        /// </summary>
        private static GameObject BuildGarageWindow()
        {
            var go = Child(Content, "GarageWindow", false);
            var window = go.AddComponent<GarageWindow>();
            Wiring.Set(window, "m_carListPrefab", GarageCarListPrefab);
            Wiring.Set(window, "m_carListTopMargin", 40);
            Wiring.Set(window, "m_headerText", Text(go, "Header"));
            Wiring.Set(window, "m_freeSlotsText", Text(go, "FreeSlots"));
            // RepairAll is created with false, like the windows above, so it starts hidden.
            var repairAll = Button(go, "RepairAll", window.RepairAll, false);
            Wiring.Set(window, "m_repairAllButton", repairAll.gameObject);
            Wiring.Set(window, "m_repairAllText", Text(repairAll.gameObject, "Text"));

            var panel = Child(go, "CarInfoPanel", false).AddComponent<CarInfoPanel>();
            // Garage is set as a property directly; every other link goes through Wiring.Set.
            panel.Garage = window;
            Wiring.Set(window, "m_carInfoPanel", panel);
            // The result screen is built first because the merge window takes it as
            // m_resultScreen.
            var result = BuildMergeResult(go);
            var merge = BuildMergeWindow(go, result);
            // The sell prompt comes after the info panel, which it references as m_carInfoPanel.
            var sell = Child(go, "CarSellPrompt", false).AddComponent<CarSellPrompt>();
            Wiring.Set(sell, "m_carInfoPanel", panel);
            Wiring.Set(sell, "m_heading", Text(sell.gameObject, "Heading"));
            Wiring.Set(sell, "m_text", Text(sell.gameObject, "Text"));
            Wiring.Set(sell, "m_cancelButtonLabel", Text(Button(sell.gameObject, "Cancel", sell.Close).gameObject, "Text"));
            Wiring.Set(sell, "m_sellButtonLabel", Text(Button(sell.gameObject, "Sell", sell.Sell).gameObject, "Text"));

            // The panel's fields are set only once the sell prompt and merge window exist, since
            // the panel references both.
            var p = panel.gameObject;
            Wiring.Set(panel, "m_carSellPrompt", sell);
            Wiring.Set(panel, "m_carMergeWindow", merge);
            Wiring.Set(panel, "m_carSprites", s_carSprites);
            Wiring.Set(panel, "m_carImage", Wiring.Add<Image>(p, "CarImage"));
            Wiring.Set(panel, "m_nameText", Text(p, "Name"));
            Wiring.Set(panel, "m_rarityAndStarsText", Text(p, "RarityAndStars"));
            Wiring.Set(panel, "m_tagText", Text(p, "Tag"));
            Wiring.Set(panel, "m_speedText", Text(p, "Speed"));
            Wiring.Set(panel, "m_speedBar", Wiring.Add<Slider>(p, "SpeedBar"));
            Wiring.Set(panel, "m_accelerationText", Text(p, "Acceleration"));
            Wiring.Set(panel, "m_accelerationBar", Wiring.Add<Slider>(p, "AccelerationBar"));
            Wiring.Set(panel, "m_handlingText", Text(p, "Handling"));
            Wiring.Set(panel, "m_handlingBar", Wiring.Add<Slider>(p, "HandlingBar"));
            Wiring.Set(panel, "m_winPercentageLabel", Text(p, "WinsLabel"));
            Wiring.Set(panel, "m_winPercentageText", Text(p, "Wins"));
            // The one spinner is wrapped in a list of a single element.
            Wiring.Set(panel, "m_loadingSpinners", new List<GameObject> { Child(p, "LoadingSpinner", false) });
            // Repair is created with false, so it starts hidden.
            var repair = Button(p, "Repair", panel.Repair, false);
            Wiring.Set(panel, "m_repairButton", repair);
            Wiring.Set(panel, "m_repairText", Text(repair.gameObject, "Text"));
            var sellButton = Button(p, "Sell", panel.ShowSellPrompt);
            Wiring.Set(panel, "m_sellButton", sellButton);
            Wiring.Set(panel, "m_sellText", Text(sellButton.gameObject, "Text"));
            var mergeButton = Button(p, "Merge", panel.OpenMergeWindow);
            Wiring.Set(panel, "m_mergeButton", mergeButton);
            Wiring.Set(panel, "m_mergeText", Text(mergeButton.gameObject, "Text"));
            Button(p, "Close", panel.Close);
            Wiring.Fill(panel);
            return go;
        }

        /// <summary>
        /// Takes the result screen from its caller instead of building it.
        /// </summary>
        private static CarMergeWindow BuildMergeWindow(GameObject parent, CarMergeResult result)
        {
            var go = Child(parent, "CarMergeWindow", false);
            var merge = go.AddComponent<CarMergeWindow>();
            Wiring.Set(merge, "m_resultScreen", result);
            Wiring.Set(merge, "m_carPrefab", CarTilePrefab);
            Wiring.Set(merge, "m_carSprites", s_carSprites);
            Wiring.Set(merge, "m_carBackgroundSize", new Vector2(300, 250));
            // A 260 by 150 car image inside a 300 by 250 background, the same sizes CarMergeResult
            // gets.
            Wiring.Set(merge, "m_carImageSize", new Vector2(260, 150));
            Wiring.Set(merge, "m_carChangeDelay", 0.3f);
            Wiring.Set(merge, "m_heading", Text(go, "Heading"));
            // The three car areas are handed over as Transforms, not GameObjects.
            Wiring.Set(merge, "m_originalCarArea", Child(go, "OriginalCar").transform);
            Wiring.Set(merge, "m_victimCarArea", Child(go, "VictimCar").transform);
            Wiring.Set(merge, "m_resultCarArea", Child(go, "ResultCar").transform);
            Wiring.Set(merge, "m_previousCarButton", Button(go, "Previous", merge.PreviousCar));
            Wiring.Set(merge, "m_nextCarButton", Button(go, "Next", merge.NextCar));
            Wiring.Set(merge, "m_swapButtonLabel", Text(Button(go, "Swap", merge.SwapCars).gameObject, "Text"));
            Wiring.Set(merge, "m_mergeDescription", Text(go, "Description"));
            var button = Button(go, "Merge", merge.Merge);
            // The button's Image is stored, not the Button, together with the two sprites for
            // certain and uncertain merges, which are both Blank.
            Wiring.Set(merge, "m_mergeButton", button.GetComponent<Image>());
            Wiring.Set(merge, "m_mergeButtonLabel", Text(button.gameObject, "Text"));
            Wiring.Set(merge, "m_mergeChanceText", Text(button.gameObject, "Chance"));
            Wiring.Set(merge, "m_certainMergeSprite", Blank());
            Wiring.Set(merge, "m_uncertainMergeSprite", Blank());
            Wiring.Set(merge, "m_mergeCostCoins", Text(go, "CoinCost"));
            Wiring.Set(merge, "m_mergeCostMetal", Text(go, "MetalCost"));
            Button(go, "Close", merge.Close);
            return merge;
        }

        private static CarMergeResult BuildMergeResult(GameObject parent)
        {
            var go = Child(parent, "CarMergeResult", false);
            var result = go.AddComponent<CarMergeResult>();
            Wiring.Set(result, "m_carPrefab", CarTilePrefab);
            Wiring.Set(result, "m_carSprites", s_carSprites);
            Wiring.Set(result, "m_carBackgroundSize", new Vector2(300, 250));
            Wiring.Set(result, "m_carImageSize", new Vector2(260, 150));
            // The original car sits at y -300 and the victim at y -700, 400 apart.
            Wiring.Set(result, "m_originalCarPosition", new Vector2(0, -300));
            Wiring.Set(result, "m_victimCarPosition", new Vector2(0, -700));
            Wiring.Set(result, "m_delayBeforeStartMove", 0.5f);
            Wiring.Set(result, "m_carMoveDuration", 0.5f);
            Wiring.Set(result, "m_delayBeforeShowResult", 0.3f);
            Wiring.Set(result, "m_delayBeforeShowText", 0.3f);
            Wiring.Set(result, "m_textShowAnimDuration", 0.5f);
            Wiring.Set(result, "m_successColor", Color.green);
            Wiring.Set(result, "m_failureColor", Color.red);
            Wiring.Set(result, "m_evolveColor", Color.yellow);
            Wiring.Set(result, "m_heading", Text(go, "Heading"));
            Wiring.Set(result, "m_resultText", Text(go, "Result"));
            var close = Button(go, "Close", result.Close);
            // The close label is created, but Text's return value is not kept in any field.
            Text(close.gameObject, "Text");
            // The close button is stored as a GameObject.
            Wiring.Set(result, "m_closeButton", close.gameObject);
            return result;
        }

        /// <summary>
        /// Uses the same list prefab and top margin of 40 as the garage window.
        /// </summary>
        private static WorkshopWindow BuildWorkshopWindow(GameObject parent)
        {
            var go = Child(parent, "WorkshopWindow", false);
            var window = go.AddComponent<WorkshopWindow>();
            Wiring.Set(window, "m_carListPrefab", GarageCarListPrefab);
            Wiring.Set(window, "m_carListTopMargin", 40);
            Wiring.Set(window, "m_headerText", Text(go, "Header"));
            Wiring.Set(window, "m_upgradeText", Text(go, "ChooseCar"));
            // WorkshopWindow has no Close of its own: the scene's button hides the window.
            Button(go, "Close", () => go.SetActive(false));

            // Each stat has a current bar and a NextStar bar next to its text.
            var panel = Child(go, "WorkshopCarInfoPanel", false).AddComponent<WorkshopCarInfoPanel>();
            var p = panel.gameObject;
            Wiring.Set(panel, "m_carSprites", s_carSprites);
            Wiring.Set(panel, "m_carImage", Wiring.Add<Image>(p, "CarImage"));
            Wiring.Set(panel, "m_nameText", Text(p, "Name"));
            Wiring.Set(panel, "m_rarityAndStarsText", Text(p, "RarityAndStars"));
            Wiring.Set(panel, "m_speedText", Text(p, "Speed"));
            Wiring.Set(panel, "m_speedBar", Wiring.Add<Slider>(p, "SpeedBar"));
            Wiring.Set(panel, "m_speedBarNextStar", Wiring.Add<Slider>(p, "SpeedBarNextStar"));
            Wiring.Set(panel, "m_accelerationText", Text(p, "Acceleration"));
            Wiring.Set(panel, "m_accelerationBar", Wiring.Add<Slider>(p, "AccelerationBar"));
            Wiring.Set(panel, "m_accelerationBarNextStar", Wiring.Add<Slider>(p, "AccelerationBarNextStar"));
            Wiring.Set(panel, "m_handlingText", Text(p, "Handling"));
            Wiring.Set(panel, "m_handlingBar", Wiring.Add<Slider>(p, "HandlingBar"));
            Wiring.Set(panel, "m_handlingBarNextStar", Wiring.Add<Slider>(p, "HandlingBarNextStar"));
            Wiring.Set(panel, "m_coinCostText", Text(p, "CoinCost"));
            Wiring.Set(panel, "m_metalCostText", Text(p, "MetalCost"));
            var upgrade = Button(p, "Upgrade", panel.Upgrade);
            Wiring.Set(panel, "m_upgradeText", Text(upgrade.gameObject, "Text"));
            Button(p, "Close", panel.Close);
            Wiring.Fill(panel);
            // The panel is stored into the window only after it has been filled.
            Wiring.Set(window, "m_workshopCarInfoPanel", panel);
            return window;
        }
    }
}
