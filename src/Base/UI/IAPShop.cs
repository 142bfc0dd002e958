/*
 * A Unity shop window that lays out diamond packs, a time-limited starter bundle and three lootbox
 * types, and reacts to purchase events raised by IAPManager. Start builds the layout and
 * subscribes to those events, and OnDestroy unsubscribes them. A real-money purchase begins in
 * Buy, which shows the loading spinner. On success the diamond balance is fetched from the server,
 * a diamond label flies to the balance counter, and the new balance is applied. A starter bundle
 * purchase sends its receipt to the server for validation before granting its lootbox and
 * diamonds, while lootboxes bought with diamonds go through their own server coroutine.
 */
using Base.Audio;
using Base.Communication.Structs;
using Base.Data;
using Base.UI.Dialogs;
using Server;
using Shared.Analytics;
using Shared.IAP;
using Shared.Logic;
using Shared.Localization;
using Shared.UI;
using Shared.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace Base.UI
{
    public class IAPShop : MenuWindow
    {
        /// <summary>
        /// Parsed from the starter bundle validation reply: diamonds becomes the new balance shown
        /// by IShowItem, and lootbox is added to the player's lootboxes.
        /// </summary>
        private struct StarterBundleValidationResponse
        {
            public int diamonds;
            public Base.Communication.Structs.Lootbox lootbox;
        }

        private struct LootboxPurchaseResponse
        {
            public Base.Communication.Structs.Lootbox lootbox;
        }

        /// <summary>
        /// Request body for starter bundle validation, carrying the store receipt together with the
        /// item's price and currency.
        /// </summary>
        private struct StarterBundleValidationPayload
        {
            public string receipt;
            public Price price;
            public StarterBundleValidationPayload(string receipt, Item item)
            {
                this.receipt = receipt;
                this.price = new Price() { size = item.Price, currency = item.PriceCurrency };
            }
        }

        private struct Price
        {
            public decimal size;
            public string currency;
        }

        /// <summary>
        /// Server reply to the diamond balance refresh; balance replaces the local value once the
        /// animation ends.
        /// </summary>
        private struct BalanceRefreshResponse
        {
            public int balance;
        }

        [SerializeField]
        private TMPro.TextMeshProUGUI m_headerText;

        [SerializeField]
        private IAPItem m_itemPrefab;

        [SerializeField]
        private StarterBundle m_starterBundlePrefab;

        [SerializeField]
        private ShopLootbox m_lootboxPrefab;

        [SerializeField]
        private LootboxSprites m_lootboxSprites;

        [SerializeField]
        private RectTransform m_itemArea;

        [SerializeField]
        private RectTransform m_lootboxArea;

        [SerializeField]
        private RectTransform m_offersArea;

        [SerializeField]
        private Vector2 m_itemSize;

        [SerializeField]
        private Vector2 m_itemMargin;

        [SerializeField]
        private GameObject m_loadingSpinner;

        [SerializeField]
        private Vector2 m_animStartPoint;

        [SerializeField]
        private Vector2 m_lootboxAnimEndPoint;

        [SerializeField]
        private Vector2 m_animBoxSize;

        [SerializeField]
        private GameObject m_animItemPrefab;

        [SerializeField]
        private GameObject m_animLootboxPrefab;

        [SerializeField]
        private Vector2 m_animItemShowPosition;

        [SerializeField]
        private float m_animItemShowDelay;

        [SerializeField]
        private float m_animStage1Duration;

        [SerializeField]
        private float m_animStage2Duration;

        [SerializeField]
        private float m_diamondBalanceX;

        [SerializeField]
        private float m_currencyTextYOffset;

        [SerializeField]
        private GameObject m_showAllItemsButton;

        [SerializeField]
        private GameObject m_itemHeaderPrefab;

        /// <summary>
        /// Assigned by CreateStarterBundle during Start; IValidateStarterBundle disables and
        /// updates it later, so it must exist before a starter bundle purchase completes.
        /// </summary>
        private StarterBundle m_starterBundle;

        /// <summary>
        /// Reference canvas height used to find the top edge in GetDiamondBalancePosition: 1920 / 2
        /// = 960.
        /// </summary>
        private const int REFERENCE_SCREEN_HEIGHT = 1920;
        private const int OffersTabIndex = 2;
        /// <summary>
        /// Row width used by ShowAllItems; CreateItems lays out its grid with a literal 3, so both
        /// must agree.
        /// </summary>
        private const int ItemsPerRow = 3;
        /// <summary>
        /// Filled by CreateItem in layout order, so ShowAllItems can show or hide items by their
        /// index.
        /// </summary>
        private List<GameObject> m_itemObjects = new List<GameObject>();

        /// <summary>
        /// Shows the offers tab only while OffersAvailable reports that the starter bundle is still
        /// open, and hides the tab otherwise.
        /// </summary>
        protected override void Awake()
        {
            var tabContainer = GetComponentInChildren<TabContainer>();
            
            if (OffersAvailable()) {
                tabContainer.ActivateTab(OffersTabIndex);
            } else {
                tabContainer.HideTab(OffersTabIndex);
            }
        }

        private void Start()
        {
            this.m_headerText.text = Localizations.I.Translate("SHOP_HEADER").ToUpper();
            this.m_showAllItemsButton.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = Localizations.I.Translate("SHOP_MORE_OFFERS").ToUpper();
            CreateItems();

            // These handlers are subscribed only after CreateItems, so m_starterBundle already
            // exists when OnStarterBundlePurchased fires.
            IAPManager.I.PurchaseSucceeded += OnPurchaseSucceeded;
            IAPManager.I.PurchaseFailed += OnPurchaseFailed;
            IAPManager.I.StarterBundlePurchased += OnStarterBundlePurchased;
        }

        private void OnDestroy()
        {
            IAPManager.I.PurchaseSucceeded -= OnPurchaseSucceeded;
            IAPManager.I.PurchaseFailed -= OnPurchaseFailed;
            IAPManager.I.StarterBundlePurchased -= OnStarterBundlePurchased;
        }

        /// <summary>
        /// The spinner stays visible until OnPurchaseFailed runs, the balance refresh in
        /// IReloadDiamondBalance returns, or starter bundle validation finishes.
        /// </summary>
        public void Buy(Shared.IAP.Item item)
        {
            IAPManager.I.Buy(item);
            m_loadingSpinner.SetActive(true);
        }

        /// <summary>
        /// The lootbox cap of 4 and the diamond balance are checked locally before any request is
        /// sent. The local balance is reduced and the lootbox added only after the server reply is
        /// parsed, and then a lootbox graphic flies to m_lootboxAnimEndPoint.
        /// </summary>
        public IEnumerator IBuyLootbox(LootboxType type)
        {
            if (Player.Lootboxes.Count >= 4)
            {
                MessageBox.Show("MESSAGE_MAX_LOOTBOXES");
                yield break;
            }

            if (!Currencies.I.Diamonds.HasEnough(type.PurchasePrice))
            {
                NotEnoughDiamondsWindow.Show();
                yield break;
            }

            var request = Server.Server.Post("lootboxes/buy", new {
                type = type._id,
                price = type.PurchasePrice
            });
            yield return request.SendWebRequest();
            var response = Server.Server.ParseResponse<LootboxPurchaseResponse>(request);

            Currencies.I.Diamonds.ChangeBalance(-type.PurchasePrice);
            Player.Lootboxes.Add(Shared.Logic.Lootbox.FromStruct(response.lootbox));
            Analytics.LootboxPurchasedEvent(type);

            GameObject lootbox = Instantiate(m_animLootboxPrefab, transform);
            // The animated copy uses the sprite of the purchased type, so it matches the box that
            // was bought.
            lootbox.transform.Find("Lootbox").GetComponent<Image>().sprite = m_lootboxSprites.Get(type);
            yield return IMoveContents((RectTransform)lootbox.transform, m_lootboxAnimEndPoint);
        }

        public void Close()
        {
            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// Example with 7 items: showAll true gives 7 items and 1 + 6 / 3 = 3 rows, while false
        /// gives min(3, 7) = 3 items and 1 row. With no items the row count is 1 + (-1) / 3 = 1,
        /// because C# integer division truncates toward zero.
        /// </summary>
        public void ShowAllItems(bool showAll)
        {
            // We must verify how many items we need to display
            int itemsToDisplay = showAll ? m_itemObjects.Count : Mathf.Min(ItemsPerRow, m_itemObjects.Count);
            
            // Get the ceil of the division to check how many rows we need to display
            int rowsToDisplay = 1 + (itemsToDisplay - 1) / ItemsPerRow;
            
            // Resize the area
            m_itemArea.sizeDelta = new Vector2(m_itemArea.sizeDelta.x, (m_itemSize.y + m_itemMargin.y) * rowsToDisplay);

            // Items past itemsToDisplay are deactivated so that the shrunken area does not show
            // later rows.
            for (int i = 0; i < m_itemObjects.Count; i++) {
                if (i < itemsToDisplay)
                    m_itemObjects[i].SetActive(true);
                else
                    m_itemObjects[i].SetActive(false);
            }
            
            m_showAllItemsButton.SetActive(!showAll);
        }

        /// <summary>
        /// Reorders the list returned by IAPManager.I.Items, builds diamond pack items in a
        /// three-column grid, places the starter bundle and lootboxes, and starts with only the
        /// first row visible.
        /// </summary>
        private void CreateItems()
        {
            Vector2 offset = m_itemSize + m_itemMargin;

            IList<Shared.IAP.Item> items = IAPManager.I.Items;
            // First throws if the list holds no StarterBundle.
            Shared.IAP.Item starterBundle = items.First(i => i is Shared.IAP.StarterBundle);
            items.Remove(starterBundle);

            // Moves the first item to the second-to-last slot, for example [A,B,C,D] becomes
            // [B,C,D] and then [B,C,A,D]. At least two items must remain after the starter bundle
            // is removed, or Insert receives index -1.
            Shared.IAP.Item lastItem = items[0];
            items.RemoveAt(0);
            items.Insert(items.Count - 1, lastItem);
                
            for (int i = 0; i < items.Count; i++)
            {
                // Columns sit at -1, 0 and +1 times offset.x, and rows move down by offset.y; for
                // example i = 4 is placed at (0, -offset.y).
                IAPItem item = CreateItem((i % 3 - 1) * offset.x, -(offset.y * (i / 3)), items[i]);
                // Index 1 is the middle of the first row, and it receives the most-popular header.
                if (i == 1)
                {
                    GameObject headerPrefab = Instantiate(m_itemHeaderPrefab, item.transform);
                    headerPrefab.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = Localizations.I.Translate("SHOP_MOST_POPULAR").ToUpper();
                }
            }

            CreateStarterBundle(-offset.x, 0, starterBundle);
            // Reports the offer as seen only once, using the local SeenOffers flag.
            if (!Player.SeenOffers.HasFlag(Offer.StarterBundle))
            {
                StartCoroutine(IOfferSeen(Offer.StarterBundle));
            }

            // Only the first three lootbox types are shown, so GetAll must return at least three.
            var lootboxTypes = LootboxTypes.GetAll();
            CreateLootbox(-offset.x, 0, lootboxTypes[0]);
            CreateLootbox(0, 0, lootboxTypes[1]);
            CreateLootbox(offset.x, 0, lootboxTypes[2]);

            ShowAllItems(false);
        }

        /// <summary>
        /// Each item's button plays the confirm sound in addition to any listener already set on
        /// the prefab.
        /// </summary>
        private IAPItem CreateItem(float x, float y, Shared.IAP.Item data)
        {
            IAPItem item = GameObject.Instantiate(this.m_itemPrefab, this.m_itemArea);
            RectTransform transform = (RectTransform)item.transform;
            transform.anchoredPosition = new Vector2(x, y);

            item.Item = data;
            m_itemObjects.Add(item.gameObject);

            item.GetComponentInChildren<Button>().onClick.AddListener(PlayPurchaseConfirmSound);

            return item;
        }

        private StarterBundle CreateStarterBundle(float x, float y, Shared.IAP.Item data)
        {
            m_starterBundle = GameObject.Instantiate(this.m_starterBundlePrefab, this.m_offersArea);
            RectTransform transform = (RectTransform)m_starterBundle.transform;
            transform.anchoredPosition = new Vector2(x, y);

            m_starterBundle.Item = data;

            m_starterBundle.GetComponentInChildren<Button>().onClick.AddListener(PlayPurchaseConfirmSound);

            return m_starterBundle;
        }

        private ShopLootbox CreateLootbox(float x, float y, LootboxType type)
        {
            ShopLootbox lootbox = GameObject.Instantiate(this.m_lootboxPrefab, this.m_lootboxArea);
            RectTransform transform = (RectTransform)lootbox.transform;
            transform.anchoredPosition = new Vector2(x, y);

            lootbox.Type = type;

            lootbox.GetComponentInChildren<Button>().onClick.AddListener(PlayPurchaseConfirmSound);
            return lootbox;
        }

        private void OnPurchaseSucceeded(Shared.IAP.Item item)
        {
            StartCoroutine(IReloadDiamondBalance(item));
        }

        /// <summary>
        /// Diamonds are read back from the server instead of adding the item's size locally, and
        /// IShowItem applies that balance after the animation.
        /// </summary>
        private IEnumerator IReloadDiamondBalance(Shared.IAP.Item item)
        {
            var request = Server.Server.Post("currencies/refresh-diamond-balance", new { });
            yield return request.SendWebRequest();
            var response = Server.Server.ParseResponse<BalanceRefreshResponse>(request);
            m_loadingSpinner.SetActive(false);

            StartCoroutine(IShowItem(item, response.balance));
        }

        private void OnStarterBundlePurchased(string receipt)
        {
            StartCoroutine(IValidateStarterBundle(receipt));
        }

        /// <summary>
        /// The server validates the receipt, and then the bundle button is disabled, its lootbox
        /// granted and the offer marked used. Next the purchase is completed, the diamonds animate
        /// to the balance, then a lootbox animates, and finally the card shows the offer as used.
        /// </summary>
        private IEnumerator IValidateStarterBundle(string receipt)
        {
            var starterBundle = IAPManager.I.Items.First(i => i is Shared.IAP.StarterBundle);
            var request = Server.Server.Post("shop/validate-starter-bundle", new StarterBundleValidationPayload(receipt, starterBundle));
            yield return request.SendWebRequest();
            var response = Server.Server.ParseResponse<StarterBundleValidationResponse>(request);

            m_loadingSpinner.SetActive(false);

            m_starterBundle.GetComponent<Button>().interactable = false;
            Player.Lootboxes.Add(Shared.Logic.Lootbox.FromStruct(response.lootbox));
            Player.UsedOffers |= Offer.StarterBundle;

            // The item returned here supplies the diamond amount shown in the flying label.
            Shared.IAP.Item bundle = IAPManager.I.CompletePurchase();
            yield return IShowItem(bundle, response.diamonds);

            GameObject lootbox = Instantiate(m_animLootboxPrefab, transform);
            yield return IMoveContents((RectTransform)lootbox.transform, m_lootboxAnimEndPoint);
            m_starterBundle.ShowOfferUsed();
        }

        private IEnumerator IOfferSeen(Offer offer)
        {
            // The flag is set locally before the request, so the seen state does not wait for the
            // server.
            Player.SeenOffers |= offer;
            var request = Server.Server.Post("shop/offer-seen", new { offer = offer });
            yield return request.SendWebRequest();

            Server.Server.DisposeRequest(request);
        }

        /// <summary>
        /// Hides the spinner on every failure; a user cancel shows no message, and every other
        /// reason shows a message box.
        /// </summary>
        private void OnPurchaseFailed(PurchaseFailureReason reason)
        {
            m_loadingSpinner.SetActive(false);

            switch (reason)
            {
                case PurchaseFailureReason.UserCancelled:
                    break;

                case PurchaseFailureReason.PurchasingUnavailable:
                    MessageBox.Show("MESSAGE_IAP_PURCHASES_DISABLED");
                    break;
                default:
                    MessageBox.Show("MESSAGE_IAP_PURCHASE_FAILED");
                    break;
            }
        }

        /// <summary>
        /// Places t at m_animStartPoint and eases it to m_animItemShowPosition, pauses there, then
        /// eases it to targetPosition and destroys it. The total time is stage1 + delay + stage2.
        /// </summary>
        private IEnumerator IMoveContents(RectTransform t, Vector2 targetPosition)
        {
            t.anchoredPosition = this.m_animStartPoint;
            t.localScale = Vector3.one;
            LeanTween.move(t, this.m_animItemShowPosition, this.m_animStage1Duration).setEase(LeanTweenType.easeOutCubic);
            yield return new WaitForSeconds(m_animStage1Duration);

            yield return new WaitForSeconds(this.m_animItemShowDelay);

            LeanTween.move(t, targetPosition, this.m_animStage2Duration).setEase(LeanTweenType.easeInCubic);
            yield return new WaitForSeconds(this.m_animStage2Duration);

            Destroy(t.gameObject);
        }

        /// <summary>
        /// The counter changes to newBalance only once the label reaches it, which makes the
        /// balance update when the diamonds arrive.
        /// </summary>
        private IEnumerator IShowItem(Shared.IAP.Item item, int newBalance)
        {
            GameObject o = Instantiate(m_animItemPrefab, transform);
            string text = TextUtils.IntToCurrency(item.Size) + TextUtils.Diamond;
            o.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = text;

            yield return IMoveContents((RectTransform)o.transform, GetDiamondBalancePosition());
            Currencies.I.Diamonds.SetBalance(newBalance);
        }

        private Vector2 GetDiamondBalancePosition()
        {
            float x = m_diamondBalanceX;
            // Example: with a box height of 100 and a text offset of 20, y = 960 - 100 - 20 = 840
            // in reference coordinates.
            float y = (REFERENCE_SCREEN_HEIGHT / 2) - m_animBoxSize.y - m_currencyTextYOffset;

            return new Vector2(x, y);
        }

        private bool OffersAvailable()
        {
            int bundleDuration = TitleData.Get<int>("Shop", "Starter bundle offer duration");
            // The offer ends bundleDuration seconds after registration. For example, 86400 gives
            // one day. Player.Registered must be in UTC to compare against ServerTime.Now.
            var endTime = Player.Registered.AddSeconds(bundleDuration);
            var timeLeft = endTime - ServerTime.Now;

            // True only while the bundle is unused and the end time is still ahead; a duration of
            // 0 makes the offer closed from registration on.
            return !Player.UsedOffers.HasFlag(Offer.StarterBundle) && timeLeft.Ticks > 0;
        }
        
        /// <summary>
        /// Public so that it can serve as a button listener, as CreateItem, CreateStarterBundle and
        /// CreateLootbox do.
        /// </summary>
        public void PlayPurchaseConfirmSound()
        {
            SoundFX.I.PlayPurchaseConfirmSound();
        }
    }
}
