using System;
using System.Collections;
using Base.Buildings;
using Base.Communication.Structs;
using Base.UI.CarList;
using Newtonsoft.Json;
using Server;
using Shared.Cars;
using Shared.Localization;
using Shared.Logic;
using Shared.Tutorial;
using Shared.UI;
using Shared.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Base.UI
{
    /* Handles the animation of revealing the car and player's options regarding the new car.
     * Brings up prompts to request whether the pending car will be discarded or a garage upgrade should
     * be issued to make room for the new car.
     */
    public class LootboxCar : MonoBehaviour
    {
        public GrantCarResult Car;

        // The image that displays the revealed car
        // Material will be set to "LootboxCar", also has "_LeftTex", "_RightTex", "_SplitPoint" uniforms
        [SerializeField] private Image m_carImage;

        // The image that displays the rarity star of the revealed car
        // Material will be set to "LootboxCar", also has "_LeftTex", "_RightTex", "_SplitPoint" uniforms
        [SerializeField] private Image m_carRarityImage;
        [SerializeField] private CarSprites m_carSprites;
        [SerializeField] private Sprite m_coveredCarSprite;
        [SerializeField] private Sprite m_carRaritySprite;
        [SerializeField] private RectTransform m_revealLine;
        [SerializeField] private float m_revealAnimationDuration;

        [SerializeField] private TextMeshProUGUI m_newCarText;
        [SerializeField] private TextMeshProUGUI m_carModelLabel;
        [SerializeField] private Vector2 m_modelLabelDefaultPosition;
        [SerializeField] private TextMeshProUGUI m_closeButtonLabel;
        [SerializeField] private TextMeshProUGUI m_noRoomText;
        [SerializeField] private TextMeshProUGUI m_discardCarButtonLabel;

        // This should contain a "Label" and the coin, metal and diamond cost panels, see scene file for reference on expected contents.
        [SerializeField] private Transform m_upgradeGarageButton;

        [SerializeField] private GameObject m_noRoomArea;
        [SerializeField] private GameObject m_closeButton;

        [SerializeField] private CarStars m_starsPrefab;
        [SerializeField] private Vector2 m_starAreaPosition;
        [SerializeField] private Vector2 m_starAreaSize;
        [SerializeField] private float m_starInterval;
        [SerializeField] private float m_firstStarX;

        [SerializeField] private CarRarityColors m_carRarityColors;

        /* Both materials draw "_LeftTex" left of "_SplitPoint" and "_RightTex" right of it.
         * "_SplitPoint" is moved along with the reveal line to uncover the car and its rarity.
         */
        private Material m_carMaterial;
        private Material m_rarityMaterial;
        private Texture2D m_transparentTexture;

        // Distance of the reveal line from the center, used to map its movement to the materials' _SplitPoint uniform.
        private float m_posMultiplier = 0f;
        private float m_imageWidth;

        private CarStars m_stars;
        private Vector3 m_revealLineStartPos;
        [SerializeField] private Vector2 m_existingCarInitialPos;
        [SerializeField] private float m_delayBeforeShowFullGarage;
        private GameObject m_existingCarObject;

        private void Awake()
        {
            // Each screen gets its own material copies, so setting the split point and textures
            // never alters the shared assets on the images.
            m_carMaterial = new Material(m_carImage.material);
            m_rarityMaterial = new Material(m_carRarityImage.material);
            m_transparentTexture = CreateTransparentTexture();
            // The line's start position is captured once, so every reveal restarts from the same
            // place after the previous one moved it.
            m_revealLineStartPos = m_revealLine.anchoredPosition3D;
        }

        private void OnDestroy()
        {
            // Materials and the texture are created at runtime in Awake, so they are destroyed
            // here or they would outlive the screen.
            Destroy(m_carMaterial);
            Destroy(m_rarityMaterial);
            Destroy(m_transparentTexture);
        }

        private void OnEnable()
        {
            // The whole reveal runs again each time the screen is activated, because the currency
            // screen hands over Car and then enables this object.
            StartCoroutine(IRewardFlow());
        }

        public void Close()
        {
            gameObject.SetActive(false);
            if (TutorialManager.I)
            {
                Tutorial.I.DialogAction();
            }
        }

        public void DiscardCar()
        {
            StartCoroutine(IDiscardCar());
        }

        public void UpgradeGarage()
        {
            StartCoroutine(IUpgradeGarage());
        }

        private IEnumerator IRewardFlow()
        {
            // Set up static assets: texts and sprites
            var model = Models.Get(Car.lootedCar.model);
            Sprite carSprite = m_carSprites.GetSpriteByName(model.Name);
            m_imageWidth = m_carImage.rectTransform.sizeDelta.x;

            m_newCarText.text = Localizations.I.Translate("LOOTBOX_CAR_NEW_CAR");
            m_carModelLabel.text = model.Name + "\n" + TextUtils.GetRarityString(Car.lootedCar.rarity) + "\n" + TextUtils.GetStarsText(Car.lootedCar.numStars);
            m_noRoomText.text = Localizations.I.Translate("LOOTBOX_CAR_NO_ROOM");
            m_closeButtonLabel.text = Localizations.I.Translate("OK_BUTTON_TEXT");
            m_discardCarButtonLabel.text = Localizations.I.Translate("LOOTBOX_CAR_DISCARD_CAR");
            SetLabelText(m_upgradeGarageButton, "Label", Localizations.I.Translate("LOOTBOX_CAR_UPGRADE_GARAGE"));


            // Hide unnecessary components
            m_newCarText.gameObject.SetActive(false);
            m_carModelLabel.gameObject.SetActive(false);
            m_noRoomArea.SetActive(false);
            m_closeButton.SetActive(false);
            m_carImage.gameObject.SetActive(true);
            m_carRarityImage.gameObject.SetActive(true);
            // Drops any car object left from a previous showing; Destroy on a null reference does
            // nothing, so the first run is fine.
            Destroy(m_existingCarObject);

            // Setup car image materials
            m_carMaterial.SetTexture("_LeftTex", carSprite.texture);
            m_carMaterial.SetTexture("_RightTex", m_coveredCarSprite.texture);
            m_carMaterial.SetFloat("_SplitPoint", 0);
            m_carImage.material = m_carMaterial;

            // Setup car rarity image materials
            m_rarityMaterial.SetTexture("_LeftTex", m_carRaritySprite.texture);
            m_rarityMaterial.SetTexture("_RightTex", m_transparentTexture);
            m_rarityMaterial.SetFloat("_SplitPoint", 0);
            m_rarityMaterial.SetColor("_Color", GetRarityColor(Car.lootedCar.rarity));
            m_carRarityImage.material = m_rarityMaterial;

            // Move the line and run a callback each frame
            m_revealLine.anchoredPosition3D = m_revealLineStartPos;
            Vector3 targetPos = m_revealLineStartPos;
            // The line travels to the mirrored x, e.g. from -300 to +300, so it sweeps across the
            // whole image symmetrically about the center.
            targetPos.x *= -1;
            // Half the sweep distance; with a start x of -300 this is 300, and LineMoved scales
            // the tween progress by it.
            m_posMultiplier = Mathf.Abs(targetPos.x);
            LeanTween.move(m_revealLine, targetPos, m_revealAnimationDuration).setOnUpdate(LineMoved);

            // Waits the same duration as the tween so the result UI appears only once the car is
            // fully uncovered.
            yield return new WaitForSeconds(m_revealAnimationDuration);

            // Only "NewCar", "DuplicateCar" and "NoRoom" are accepted; any other server result
            // throws and the close button is never shown.
            switch (Car.result)
            {
                // If new car is given, set up a full display of car + starred reward
                case "NewCar":
                    MoveModelLabelDown();
                    m_newCarText.gameObject.SetActive(true);
                    m_carModelLabel.gameObject.SetActive(true);
                    // A duplicate is added the same way as a new car; only the "new car" heading
                    // differs between the two.
                    Player.AddNewCar(Car.car);
                    break;
                // If existing car is given
                case "DuplicateCar":
                    MoveModelLabelDown();
                    m_carModelLabel.gameObject.SetActive(true);
                    Player.AddNewCar(Car.car);
                    break;
                // If there's not enough room, display the appropriate garage UI, and don't award it yet
                case "NoRoom":
                    // The pending car is not added here; it is added after a paid upgrade, or
                    // dropped by the discard request.
                    yield return IShowLackOfRoom();
                    yield break;
                default:
                    throw new ArgumentException(string.Format("Unknown grant car result {0}", Car.result));
            }

            m_closeButton.gameObject.SetActive(true);
        }

        private IEnumerator IShowLackOfRoom()
        {
            m_newCarText.gameObject.SetActive(true);
            m_carModelLabel.gameObject.SetActive(true);

            MoveModelLabelDown();

            // This cost block must stay identical to the one in IUpgradeGarage, or the shown
            // prices will differ from what is charged.
            int neededCoins = Garage.I.UpgradeCoinCost;
            int neededMetal = Garage.I.UpgradeMetalCost;
            // Shortfalls are clamped at zero, so a player with 800 coins against a 500 cost has
            // nothing missing and pays 500 coins.
            int missingCoins = Mathf.Max(0, neededCoins - Currencies.I.Coins.Balance);
            int missingMetal = Mathf.Max(0, neededMetal - Currencies.I.Metal.Balance);
            // Only the missing part is converted into diamonds, e.g. 500 needed with 300 held pays
            // 300 coins plus diamonds for 200.
            int exchangeCost = MathUtils.SoftCurrencyToDiamonds(neededCoins + neededMetal,
                missingCoins + missingMetal);
            // The diamond price covers both the currency exchange and the rush that finishes the
            // upgrade instantly.
            int diamondCost = exchangeCost + Garage.I.RushCost;
            int coinCost = neededCoins - missingCoins;
            int metalCost = neededMetal - missingMetal;

            SetLabelText(m_upgradeGarageButton, "CoinCostPanel/Text", coinCost.ToString());
            SetLabelText(m_upgradeGarageButton, "MetalCostPanel/Text", metalCost.ToString());
            SetLabelText(m_upgradeGarageButton, "DiamondCostPanel/Text", diamondCost.ToString());

            // If the garage upgrade costs more than what's possible to have in the vault...
            if (neededCoins > Vault.MaximumCoins || neededMetal > Vault.MaximumMetal)
            {
                Debug.LogWarning("Garage upgrade cost exceeds vault's capacity, garage upgrade isn't possible");
                m_upgradeGarageButton.GetComponent<Button>().interactable = false;
            }

            yield return new WaitForSeconds(m_delayBeforeShowFullGarage);
            m_noRoomArea.SetActive(true);
        }

        private void LineMoved(float val)
        {
            /* Update the materials' split point to follow the reveal line.
             * (val - 0.5f) * 2 gives the distance from the midpoint in range [-1, 1], multiplied by m_posMultiplier
             * it becomes the line's local x. Dividing by the image width and adding 0.5 maps it to (0, 1).
             */
            float xPos = (val - 0.5f) * 2 * m_posMultiplier;
            float splitpoint = xPos / m_imageWidth + 0.5f;
            m_carMaterial.SetFloat("_SplitPoint", splitpoint);
            m_rarityMaterial.SetFloat("_SplitPoint", splitpoint);
        }

        private CarStars CreateStars(Transform car)
        {
            var stars = Instantiate(m_starsPrefab, car);
            RectTransform t = (RectTransform)stars.transform;
            t.anchorMin = new Vector2(0.5f, 0f);
            t.anchorMax = new Vector2(0.5f, 0f);
            t.pivot = new Vector2(0.5f, 0f);
            t.anchoredPosition = m_starAreaPosition;
            t.sizeDelta = m_starAreaSize;
            return stars;
        }

        private static void SetLabelText(Transform transform, string labelPath, string text)
        {
            // Paths are relative to the given transform and must match the button's child
            // hierarchy exactly; a missing child makes Find return null.
            transform.Find(labelPath).GetComponent<TextMeshProUGUI>().text = text;
        }

        private IEnumerator IDiscardCar()
        {
            // The pending car is only forgotten on the server; nothing is added on the client, and
            // the screen closes whatever the response.
            UnityWebRequest request = Server.Server.Post("lootboxes/discard-pending-car", new {});
            yield return request.SendWebRequest();
            Server.Server.DisposeRequest(request);
            Close();
        }

        // Startup a garage upgrade, and exchange currencies if required
        private IEnumerator IUpgradeGarage()
        {
            Garage garage = Garage.I;

            int neededCoins = garage.UpgradeCoinCost;
            int neededMetal = garage.UpgradeMetalCost;
            int missingCoins = Mathf.Max(0, neededCoins - Currencies.I.Coins.Balance);
            int missingMetal = Mathf.Max(0, neededMetal - Currencies.I.Metal.Balance);
            int exchangeCost = MathUtils.SoftCurrencyToDiamonds(neededCoins + neededMetal,
                missingCoins + missingMetal);
            int diamondCost = exchangeCost + garage.RushCost;
            int coinCost = neededCoins - missingCoins;
            int metalCost = neededMetal - missingMetal;

            // Checks the whole diamond price up front, so neither request is sent when the player
            // cannot afford it.
            if (!Currencies.I.Diamonds.HasEnough(diamondCost))
            {
                NotEnoughDiamondsWindow.Show();
                yield break;
            }

            // Buy necessary soft currency
            UnityWebRequest request = Server.Server.Post("currencies/convert", new
            {
                coins = neededCoins,
                metal = neededMetal,
                cost = exchangeCost
            });

            yield return request.SendWebRequest();
            if (!Server.Server.DisposeRequest(request)) yield break;

            // Buy rush speedup request
            request = Server.Server.Post("buildings/upgrade-garage-instantly", new { buildingRushCost = garage.RushCost });
            yield return request.SendWebRequest();
            if (!Server.Server.DisposeRequest(request)) yield break;

            // Upgrade garage on client and give the car
            garage.FinishUpgrade();
            Player.AddNewCar(Car.car);

            // Deduct currencies and diamonds
            Currencies.I.Coins.ChangeBalance(-coinCost);
            Currencies.I.Metal.ChangeBalance(-metalCost);
            Currencies.I.Diamonds.ChangeBalance(-diamondCost);

            Close();
        }

        private void MoveModelLabelDown()
        {
            RectTransform t = (RectTransform)m_carModelLabel.transform;
            t.anchoredPosition = m_modelLabelDefaultPosition;
        }

        private Color GetRarityColor(Rarity rarity)
        {
            // The rarity's numeric value indexes the color table, so the table needs one entry per
            // rarity in enum order.
            return m_carRarityColors.BackgroundAndBorderColors[(int)rarity].BackgroundColor;
        }

        // Small image since it'll be stretched to any size
        private Texture2D CreateTransparentTexture()
        {
            // Any size works because the material stretches it; 16×16 keeps the allocation small.
            var texture = new Texture2D(16, 16);
            var pixels = new Color[texture.width * texture.height];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = Color.clear;
            }

            texture.SetPixels(pixels);
            texture.Apply();

            return texture;
        }
    }
}
