// The Base scene's lootbox and shop pieces: the navigation bar's warehouse button with the warehouse window (a
// box per lootbox held, empty slots for the rest), the box opening screens on the overlay canvas (currencies
// flying into the bar, then the car from the box), and the shop at OverlayCanvas/IAPShop with its tabs (diamond
// packs, lootboxes, the starter bundle offer), where the currency bar's buy button and the not-enough-diamonds
// window lead.
using System.Collections.Generic;
using System.Reflection;
using Base.UI;
using Shared.Cars;
using Shared.Loot;
using Shared.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class BaseScene
    {
        static partial void Shop()
        {
            // The opening screen and the shop play their sounds through the Base scene's sound player.
            if (!Object.FindObjectOfType<Base.Audio.SoundFX>()) Wiring.Fill(new GameObject("SoundFX").AddComponent<Base.Audio.SoundFX>());

            var sprites = LootboxArt();
            var carScreen = LootboxCarScreen();
            var opening = LootboxOpeningScreen(sprites, carScreen);
            BuildWarehouse(sprites, opening);
            BuildShop(sprites);
        }

        /// <summary>Missing art: a blank icon and three blank opening frames for each lootbox type, and for each mission reward bracket.</summary>
        private static LootboxSprites LootboxArt()
        {
            List<LootboxSprites.LootboxSpriteSet> Sets(int count)
            {
                var sets = new List<LootboxSprites.LootboxSpriteSet>();
                for (int i = 0; i < count; i++)
                    sets.Add(new LootboxSprites.LootboxSpriteSet { Icon = Blank(), OpeningFrames = new List<Sprite> { Blank(), Blank(), Blank() } });
                return sets;
            }
            var sprites = ScriptableObject.CreateInstance<LootboxSprites>();
            SetAsset(sprites, "m_lootboxes", Sets(4));
            SetAsset(sprites, "m_rewardBrackets", Sets(3));
            return sprites;
        }

        /// <summary>Sets a serialized field of an asset, as the asset file would.</summary>
        private static void SetAsset(ScriptableObject asset, string field, object value)
            => asset.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(asset, value);

        // ---- the warehouse ----

        private static void BuildWarehouse(LootboxSprites sprites, LootboxCurrencyGain opening)
        {
            var boxPrefab = Prefab("Box").AddComponent<Box>();
            Wiring.Set(boxPrefab, "m_image", Wiring.Add<Image>(boxPrefab.gameObject, "Image"));
            Wiring.Set(boxPrefab, "m_nameText", Text(boxPrefab.gameObject, "Name"));
            Wiring.Set(boxPrefab, "m_lootboxSprites", sprites);
            var emptySlot = Prefab("EmptySlot");
            emptySlot.AddComponent<Image>().sprite = Blank();

            var window = Child(Content, "WarehouseWindow", false).AddComponent<WarehouseWindow>();
            Wiring.Set(window, "m_headerText", Text(window.gameObject, "Header"));
            Wiring.Set(window, "m_lootboxPrefab", boxPrefab);
            Wiring.Set(window, "m_emptySlotPrefab", emptySlot);
            Wiring.Set(window, "m_lootboxPositions", new Rect(-250, -250, 500, 500));
            Wiring.Set(window, "m_rewardWindow", opening);

            var button = Button(Buttons, "WarehouseButton", null);
            var navbar = button.gameObject.AddComponent<NavbarWarehouseButton>();
            button.onClick.AddListener(navbar.ShowWindow);
            Wiring.Set(navbar, "m_window", window.gameObject);
            Wiring.Set(navbar, "m_buttonBackground", button.GetComponent<Image>());
            Wiring.Set(navbar, "m_buttonImage", Wiring.Add<Image>(button.gameObject, "Icon"));
            Wiring.Set(navbar, "m_buttonBackgroundSprite", Blank());
            Wiring.Set(navbar, "m_buttonBackgroundSelectedSprite", Blank());
        }

        // ---- opening a box ----

        /// <summary>OverlayCanvas/LootboxCurrencyGain: the box opens, then coins, metal and diamonds fly into its own currency bar; saved inactive.</summary>
        private static LootboxCurrencyGain LootboxOpeningScreen(LootboxSprites sprites, LootboxCar next)
        {
            var gain = Child(Overlay, "LootboxCurrencyGain", false).AddComponent<LootboxCurrencyGain>();
            Wiring.Set(gain, "m_currencyBarPrefab", Prefabs.transform.Find("CurrencyBar").GetComponent<CurrencyBar>());
            Wiring.Set(gain, "m_lootboxImage", Wiring.Add<Image>(gain.gameObject, "Lootbox"));
            // The box model plays its opening clip, and a tap (with its collider) the reopen clip.
            var model = Child(gain.gameObject, "LootboxModel");
            model.AddComponent<Animator>();
            model.AddComponent<BoxCollider2D>();
            model.AddComponent<global::Animation>();
            Wiring.Set(gain, "m_lootboxSprites", sprites);
            RewardTimings(gain);
            Wiring.Set(gain, "m_nextScreen", next);
            return gain;
        }

        /// <summary>The layout and pace of the rewards flying in, the same on both reward screens.</summary>
        internal static void RewardTimings(Component gain)
        {
            Wiring.Set(gain, "m_animationTime", 1f);
            Wiring.Set(gain, "m_delayBeforeCurrency", 0.3f);
            Wiring.Set(gain, "m_rewardBoxSize", new Vector2(300, 80));
            Wiring.Set(gain, "m_initialRewardAngle", 30f);
            Wiring.Set(gain, "m_rewardShowPosition", new Vector2(0, 200));
            Wiring.Set(gain, "m_stage1Duration", 0.4f);
            Wiring.Set(gain, "m_rewardShowDelay", 0.3f);
            Wiring.Set(gain, "m_coinTextX", -300);
            Wiring.Set(gain, "m_metalTextX", 0);
            Wiring.Set(gain, "m_diamondTextX", 300);
            Wiring.Set(gain, "m_currencyTextYOffset", 20f);
            Wiring.Set(gain, "m_stage2Duration", 0.4f);
            Wiring.Set(gain, "m_delayAfterFlow", 0.5f);
        }

        /// <summary>
        /// OverlayCanvas/LootboxCar: the car from a box is revealed; a new or duplicate car is kept, and with no
        /// room the player discards it or upgrades the garage at once; saved inactive.
        /// </summary>
        private static LootboxCar LootboxCarScreen()
        {
            var screen = Child(Overlay, "LootboxCar", false).AddComponent<LootboxCar>();
            var go = screen.gameObject;
            var carSprites = ScriptableObject.CreateInstance<CarSprites>();
            var modelSprites = new List<Sprite>();
            foreach (var model in Models.GetAll())
            {
                var sprite = Blank();
                sprite.name = model.Name;
                modelSprites.Add(sprite);
            }
            SetAsset(carSprites, "m_sprites", modelSprites);
            var rarityColors = ScriptableObject.CreateInstance<CarRarityColors>();
            for (int i = 0; i < 5; i++) rarityColors.BackgroundAndBorderColors.Add(new CarRarityColors.Colors { BackgroundColor = Color.white, BorderColor = Color.white });

            Wiring.Set(screen, "m_carImage", Wiring.Add<Image>(go, "Car"));
            Wiring.Set(screen, "m_carRarityImage", Wiring.Add<Image>(go, "Rarity"));
            Wiring.Set(screen, "m_carSprites", carSprites);
            Wiring.Set(screen, "m_coveredCarSprite", Blank());
            Wiring.Set(screen, "m_carRaritySprite", Blank());
            Wiring.Set(screen, "m_carRarityColors", rarityColors);
            var line = (RectTransform)Child(go, "RevealLine").transform;
            line.anchoredPosition = new Vector2(-300, 0);
            Wiring.Set(screen, "m_revealLine", line);
            Wiring.Set(screen, "m_revealAnimationDuration", 1f);
            Wiring.Set(screen, "m_newCarText", Text(go, "NewCar"));
            Wiring.Set(screen, "m_carModelLabel", Text(go, "Model"));
            Wiring.Set(screen, "m_modelLabelDefaultPosition", new Vector2(0, -250));
            Wiring.Set(screen, "m_delayBeforeShowFullGarage", 0.5f);

            var noRoom = Child(go, "NoRoom", false);
            Wiring.Set(screen, "m_noRoomArea", noRoom);
            Wiring.Set(screen, "m_noRoomText", Text(noRoom, "Text"));
            var discard = Button(noRoom, "Discard", screen.DiscardCar);
            Wiring.Set(screen, "m_discardCarButtonLabel", Text(discard.gameObject, "Text"));
            var upgrade = Button(noRoom, "UpgradeGarage", screen.UpgradeGarage);
            Text(upgrade.gameObject, "Label");
            foreach (var panel in new[] { "CoinCostPanel", "MetalCostPanel", "DiamondCostPanel" }) Text(Child(upgrade.gameObject, panel), "Text");
            Wiring.Set(screen, "m_upgradeGarageButton", upgrade.transform);

            var close = Button(go, "Close", screen.Close);
            Wiring.Set(screen, "m_closeButton", close.gameObject);
            Wiring.Set(screen, "m_closeButtonLabel", Text(close.gameObject, "Text"));
            return screen;
        }

        // ---- the shop ----

        /// <summary>
        /// OverlayCanvas/IAPShop, where the currency bar finds it; saved inactive. Tabs 0, 1 and 2 show the diamond
        /// packs, the lootboxes and the starter bundle offer. The shop fills the three areas once, at its first
        /// opening, whichever tab shows then, so each item's button sits on the item's root (found even while its
        /// tab is hidden), and the texts it sets through GetComponentInChildren sit on their objects' roots.
        /// </summary>
        private static void BuildShop(LootboxSprites sprites)
        {
            var shop = Child(Overlay, "IAPShop", false).AddComponent<IAPShop>();
            var go = shop.gameObject;
            Wiring.Set(shop, "m_headerText", Text(go, "Header"));

            var tabs = Child(go, "Tabs").AddComponent<TabContainer>();
            var pages = new GameObject[3];
            var tabButtons = new Button[3];
            string[] names = { "Diamonds", "Lootboxes", "Offers" };
            for (int i = 0; i < 3; i++)
            {
                tabButtons[i] = Button(tabs.gameObject, names[i] + "Tab", null);
                pages[i] = Child(tabs.gameObject, names[i]);
            }
            Wiring.Set(tabs, "m_tabButtons", tabButtons);
            Wiring.Set(tabs, "m_pages", pages);

            Wiring.Set(shop, "m_itemArea", (RectTransform)Child(pages[0], "Items").transform);
            var more = Text(pages[0], "MoreOffers").gameObject.AddComponent<Button>();
            more.onClick.AddListener(() => shop.ShowAllItems(true));
            Wiring.Set(shop, "m_showAllItemsButton", more.gameObject);
            Wiring.Set(shop, "m_lootboxArea", (RectTransform)Child(pages[1], "Items").transform);
            Wiring.Set(shop, "m_offersArea", (RectTransform)Child(pages[2], "Items").transform);
            Button(go, "Close", shop.Close);
            Wiring.Set(shop, "m_loadingSpinner", Spinner(go));

            Wiring.Set(shop, "m_itemPrefab", IAPItemPrefab());
            Wiring.Set(shop, "m_starterBundlePrefab", StarterBundlePrefab());
            Wiring.Set(shop, "m_lootboxPrefab", ShopLootboxPrefab(sprites));
            Wiring.Set(shop, "m_lootboxSprites", sprites);
            Wiring.Set(shop, "m_itemHeaderPrefab", Text(Prefabs, "MostPopular").gameObject);
            Wiring.Set(shop, "m_animItemPrefab", Text(Prefabs, "FlyingDiamonds").gameObject);
            var flyingBox = Prefab("FlyingLootbox");
            Wiring.Add<Image>(flyingBox, "Lootbox");
            Wiring.Set(shop, "m_animLootboxPrefab", flyingBox);

            Wiring.Set(shop, "m_itemSize", new Vector2(300, 400));
            Wiring.Set(shop, "m_itemMargin", new Vector2(30, 30));
            Wiring.Set(shop, "m_animStartPoint", Vector2.zero);
            Wiring.Set(shop, "m_lootboxAnimEndPoint", new Vector2(0, -900));
            Wiring.Set(shop, "m_animBoxSize", new Vector2(300, 80));
            Wiring.Set(shop, "m_animItemShowPosition", new Vector2(0, 200));
            Wiring.Set(shop, "m_animItemShowDelay", 0.3f);
            Wiring.Set(shop, "m_animStage1Duration", 0.4f);
            Wiring.Set(shop, "m_animStage2Duration", 0.4f);
            Wiring.Set(shop, "m_diamondBalanceX", 300f);
            Wiring.Set(shop, "m_currencyTextYOffset", 20f);

            // The not-enough-diamonds window (built before the shop) opens the shop on its diamond tab.
            var notEnough = Overlay.transform.Find("NotEnoughDiamondsWindow")?.GetComponent<NotEnoughDiamondsWindow>();
            if (notEnough != null)
            {
                Wiring.Set(notEnough, "m_shop", go);
                Wiring.Set(notEnough, "m_shopTabs", tabs);
            }
        }

        private static IAPItem IAPItemPrefab()
        {
            var button = Button(Prefabs, "IAPItem", null);
            var item = button.gameObject.AddComponent<IAPItem>();
            button.onClick.AddListener(item.Buy);
            Wiring.Set(item, "m_sizeLabel", Text(item.gameObject, "Size"));
            Wiring.Set(item, "m_priceLabel", Text(item.gameObject, "Price"));
            return item;
        }

        private static StarterBundle StarterBundlePrefab()
        {
            var button = Button(Prefabs, "StarterBundle", null);
            var bundle = button.gameObject.AddComponent<StarterBundle>();
            button.onClick.AddListener(bundle.Buy);
            var go = bundle.gameObject;
            Wiring.Set(bundle, "m_headerText", Text(go, "Header"));
            Wiring.Set(bundle, "m_limitedTimeOfferText", Text(go, "LimitedTimeOffer"));
            Wiring.Set(bundle, "m_countdown", Text(go, "Countdown"));
            Wiring.Set(bundle, "m_sizeLabel", Text(go, "Size"));
            Wiring.Set(bundle, "m_priceLabel", Text(go, "Price"));
            var unavailable = Text(go, "OfferUnavailable").gameObject;
            unavailable.SetActive(false);
            Wiring.Set(bundle, "m_offerUnavailable", unavailable);
            Wiring.Set(bundle, "m_buyButton", button);
            return bundle;
        }

        private static ShopLootbox ShopLootboxPrefab(LootboxSprites sprites)
        {
            var button = Button(Prefabs, "ShopLootbox", null);
            var lootbox = button.gameObject.AddComponent<ShopLootbox>();
            button.onClick.AddListener(lootbox.Buy);
            Wiring.Set(lootbox, "m_image", Wiring.Add<Image>(lootbox.gameObject, "Image"));
            Wiring.Set(lootbox, "m_nameLabel", Text(lootbox.gameObject, "Name"));
            Wiring.Set(lootbox, "m_priceLabel", Text(lootbox.gameObject, "Price"));
            Wiring.Set(lootbox, "m_lootboxSprites", sprites);
            return lootbox;
        }
    }
}
