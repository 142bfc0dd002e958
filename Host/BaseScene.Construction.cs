// The Base scene's construction windows, as Unity's scene file would hold them: upgrade, "another build
// is running", not enough coins or metal, not enough diamonds, the build window with its card prefab, and
// the "headquarters upgraded" popup.
using Base.Buildings;
using Base.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class BaseScene
    {
        /// <summary>
        /// Each window here is created as a child with false, given its component, its texts and
        /// buttons by name, then stored into a field of Windows. The diamonds window is the one
        /// that goes under Overlay instead and is not stored into Windows.
        /// </summary>
        static partial void Construction()
        {
            // The component's own GameObject is the parent for the windows; Windows itself is
            // still the target of the field assignments.
            var windows = Windows.gameObject;

            var upgrade = Child(windows, "UpgradeWindow", false).AddComponent<UpgradeWindow>();
            var go = upgrade.gameObject;
            Wiring.Set(upgrade, "m_headerText", Text(go, "Header"));
            Wiring.Set(upgrade, "m_levelText", Text(go, "Level"));
            Wiring.Set(upgrade, "m_statsText", Text(go, "Stats"));
            Wiring.Set(upgrade, "m_buildingImage", Wiring.Add<Image>(go, "Picture"));
            Wiring.Set(upgrade, "m_coinCostText", Text(go, "CoinCost"));
            Wiring.Set(upgrade, "m_metalCostText", Text(go, "MetalCost"));
            // A null action adds no click listener here; the button reaches the window only
            // through m_upgradeButton.
            var upgradeButton = Button(go, "Upgrade", null);
            Wiring.Set(upgrade, "m_upgradeButton", upgradeButton);
            // The label is a child of the button, so Text gets the button's GameObject rather than
            // the window's.
            Wiring.Set(upgrade, "m_upgradeText", Text(upgradeButton.gameObject, "Text"));
            var instant = Button(go, "InstantUpgrade", null);
            Wiring.Set(upgrade, "m_rushUpgradeButton", instant);
            Wiring.Set(upgrade, "m_rushUpgradeText", Text(instant.gameObject, "Text"));
            // The diamond cost is a second child of the instant-upgrade button, next to its label.
            Wiring.Set(upgrade, "m_diamondCostText", Text(instant.gameObject, "Cost"));
            // Close buttons here call the window's own Close, unlike the build window, which has
            // no such method.
            Button(go, "Close", upgrade.Close);
            Wiring.Set(Windows, "m_upgradeWindow", upgrade);

            var another = Child(windows, "AnotherBuildWindow", false).AddComponent<AnotherBuildWindow>();
            go = another.gameObject;
            Wiring.Set(another, "m_headerText", Text(go, "Header"));
            Wiring.Set(another, "m_buildingImage", Wiring.Add<Image>(go, "Picture"));
            Wiring.Set(another, "m_completeText", Text(go, "Text"));
            var rush = Button(go, "Rush", null);
            Wiring.Set(another, "m_rushButton", rush);
            Wiring.Set(another, "m_rushText", Text(rush.gameObject, "Text"));
            Wiring.Set(another, "m_rushCostText", Text(rush.gameObject, "Cost"));
            Button(go, "Close", another.Close);
            Wiring.Set(Windows, "m_anotherBuildWindow", another);

            var currency = Child(windows, "NotEnoughCurrencyWindow", false).AddComponent<NotEnoughCurrencyWindow>();
            go = currency.gameObject;
            Wiring.Set(currency, "m_headerText", Text(go, "Header"));
            Wiring.Set(currency, "m_missingCurrenciesText", Text(go, "Missing"));
            Wiring.Set(currency, "m_convertText", Text(go, "Text"));
            var convert = Button(go, "Convert", null);
            Wiring.Set(currency, "m_convertButton", convert);
            Wiring.Set(currency, "m_convertButtonText", Text(convert.gameObject, "Text"));
            Button(go, "Close", currency.Close);
            Wiring.Set(Windows, "m_notEnoughCurrencyWindow", currency);

            // The build window has its own helper because it also needs the card prefab and one
            // sprite per building.
            Wiring.Set(Windows, "m_buildWindow", BuildWindow(windows));

            // Parented to Overlay rather than to the Windows object.
            var diamonds = Child(Overlay, "NotEnoughDiamondsWindow", false).AddComponent<NotEnoughDiamondsWindow>();
            go = diamonds.gameObject;
            Wiring.Set(diamonds, "m_text", Text(go, "Text"));
            // OpenShop is the click action; the label is then looked up inside the returned
            // button.
            Wiring.Set(diamonds, "m_buttonText", Text(Button(go, "OpenShop", diamonds.OpenShop).gameObject, "Text"));
            Button(go, "Close", diamonds.Close);

            // The headquarters popup goes under Canvas, not Windows.
            HeadquartersUpgradedWindow();
        }

        /// <summary>
        /// Returns the window so the caller can store it in Windows' m_buildWindow.
        /// </summary>
        private static BuildWindow BuildWindow(GameObject windows)
        {
            var window = Child(windows, "BuildWindow", false).AddComponent<BuildWindow>();
            var go = window.gameObject;
            Wiring.Set(window, "m_buildText", Text(go, "Header"));
            Wiring.Set(window, "m_content", Child(go, "Content"));
            // Built once here; every card the window shows is made from this one object.
            Wiring.Set(window, "m_buildingCardPrefab", BuildingCardPrefab());
            // The cards show the buildings' own pictures; the construction site's is never shown.
            foreach (var name in new[] { "ConstructionYard", "Factory", "Garage", "Headquarters", "PitStop", "RaceControl", "ResearchLab", "Vault", "Warehouse", "Workshop" })
                Wiring.Set(window, "m_" + char.ToLower(name[0]) + name.Substring(1) + "Sprite", Prefabs.transform.Find(name).GetComponent<Image>().sprite);
            // The loop builds each field name by lowering the first letter, so "PitStop" gives
            // "m_pitStopSprite"; "PROffice" would give "m_pROfficeSprite", so its field is set by
            // hand. Each name must exist under Prefabs: Find returns null for a missing child and
            // GetComponent on it throws.
            Wiring.Set(window, "m_prOfficeSprite", Prefabs.transform.Find("PROffice").GetComponent<Image>().sprite);
            Wiring.Set(window, "m_constructionSiteSprite", Blank());
            // BuildWindow has no close method: its button hides the window, as a persistent call would.
            Wiring.Set(window, "m_closeButton", Button(go, "Close", () => go.SetActive(false)).gameObject);
            return window;
        }

        private static GameObject BuildingCardPrefab()
        {
            var go = Prefab("BuildingCard");
            ((RectTransform)go.transform).sizeDelta = new Vector2(1000, 400);
            go.AddComponent<Image>();
            // The root's Image and Button make the whole card tappable.
            go.AddComponent<Button>();
            var card = go.AddComponent<BuildingCard>();
            Wiring.Set(card, "m_buildingImage", Wiring.Add<Image>(go, "Picture"));
            Wiring.Set(card, "m_nameText", Text(go, "Name"));
            Wiring.Set(card, "m_descriptionText", Text(go, "Description"));
            // The time shares its group with the costs: a locked card hides both.
            var cost = Child(go, "Cost");
            Wiring.Set(card, "m_costPanel", cost);
            Wiring.Set(card, "m_timeText", Text(cost, "Time"));
            Wiring.Set(card, "m_coinText", Text(cost, "Coins"));
            Wiring.Set(card, "m_metalText", Text(cost, "Metal"));
            // Locked starts hidden and is handed to the card as m_unableToBuildPanel.
            Wiring.Set(card, "m_unableToBuildPanel", Child(go, "Locked", false));
            return go;
        }

        /// <summary>Its own object stays active to hear the headquarters' upgrades; the popup inside it shows and hides.</summary>
        private static void HeadquartersUpgradedWindow()
        {
            // Parented to Canvas, outside the Windows object.
            var window = Child(Canvas, "HeadquartersUpgradedWindow").AddComponent<HeadquartersUpgradedWindow>();
            // A different object from the upgrade window built above, though both are named
            // UpgradeWindow; they sit under different parents.
            var popup = Child(window.gameObject, "UpgradeWindow", false);
            Wiring.Set(window, "m_upgradeWindow", popup);
            var info = Child(popup, "Info");
            Wiring.Set(window, "m_upgradeInfoWindow", info);
            Wiring.Set(window, "m_levelText", Text(info, "Level"));
            Wiring.Set(window, "m_coinProductionText", Text(info, "CoinProduction"));
            // The new-building block starts hidden inside the info panel.
            var building = Child(info, "NewBuilding", false);
            Wiring.Set(window, "m_newBuilding", building);
            Wiring.Set(window, "m_newBuildingText", Text(building, "Text"));
            Wiring.Set(window, "m_newBuildingImage", Wiring.Add<Image>(building, "Picture"));
            // OK calls the window component's HideUpgradeWindow rather than deactivating the popup
            // directly.
            Button(popup, "OK", window.HideUpgradeWindow);
        }
    }
}
