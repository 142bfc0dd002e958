/*
 * Plays a lootbox reward sequence on a UI screen. When enabled, it cycles the sprite frames for
 * the box's bracket, then floats a text label for each nonzero currency amount out of the box,
 * holds it, slides it toward the currency bar, and credits the balance. Start builds a currency
 * bar across the top of the screen, and OnEnable runs the flow coroutine, which reads Rewards at
 * once. The rewards run strictly one after another: coins, then metal, then diamonds. At the end
 * the flow either passes the car to the next screen and deactivates itself, or shows the close
 * button.
 */
using System.Collections;
using System.Collections.Generic;
using Base.Audio;
using Base.Communication.Structs;
using Shared.Localization;
using Shared.Logic;
using Shared.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace Base.UI
{
    public class CurrencyGainWithoutBox : MonoBehaviour
    {
        /// <summary>
        /// Positions are computed in a reference space 1920 units tall; both
        /// GetCurrencyTextPosition and GetRewardStartPosition depend on it.
        /// </summary>
        private const int REFERENCE_SCREEN_HEIGHT = 1920;
        [SerializeField] private CurrencyBar m_currencyBarPrefab;
        [SerializeField] private Image m_lootboxImage;
        [SerializeField] private LootboxSprites m_lootboxSprites;
        /// <summary>
        /// This is the total time for the sprite-frame loop, split evenly across the frames.
        /// </summary>
        [SerializeField] private float m_animationTime;
        [SerializeField] private float m_delayBeforeCurrency;
        [SerializeField] private Vector2 m_rewardBoxSize;
        [SerializeField] private float m_initialRewardAngle;
        [SerializeField] private Vector2 m_rewardShowPosition;
        [SerializeField] private float m_stage1Duration;
        [SerializeField] private float m_rewardShowDelay;
        [SerializeField] private int m_coinTextX;
        [SerializeField] private int m_metalTextX;
        [SerializeField] private int m_diamondTextX;
        [SerializeField] private float m_currencyTextYOffset;
        [SerializeField] private float m_stage2Duration;
        [SerializeField] private float m_delayAfterFlow;
        [SerializeField] private LootboxCar m_nextScreen;
        [SerializeField] private TMPro.TextMeshProUGUI m_closeButtonLabel;
        [SerializeField] private GameObject m_closeButton;
        CurrencyBar m_currencyBar;

        public struct CurrencyGain
        {
            public LootboxRewards Rewards;
            public bool IgnoreLimits;
            /// <summary>
            /// Lootbox bracket, used to pick the lootbox animation sprites
            /// </summary>
            public int Bracket;
            /// <summary>
            /// True if the car reward screen follows this one.
            /// </summary>
            public bool GrantCar;

            public CurrencyGain(LootboxRewards rewards, bool ignoreLimits, int bracket, bool grantCar)
            {
                Rewards = rewards;
                IgnoreLimits = ignoreLimits;
                Bracket = bracket;
                GrantCar = grantCar;
            }
        }
        /// <summary>
        /// Assign this before the GameObject is enabled, because OnEnable starts the flow and the
        /// flow reads Bracket immediately.
        /// </summary>
        public CurrencyGain Rewards;

        void Start()
        {
            CreateCurrencyBar();
        }

        void OnEnable()
        {
            StartCoroutine(IRewardFlow());
        }

        private void CreateCurrencyBar()
        {
            // The bar stretches across the top edge and is 115 units tall, with a top-center
            // pivot, so an anchoredPosition of zero sits flush against the top.
            m_currencyBar = Instantiate(m_currencyBarPrefab, transform);
            var rectTransform = (RectTransform) m_currencyBar.transform;
            rectTransform.anchorMin = new Vector2(0, 1);
            rectTransform.anchorMax = new Vector2(1, 1);
            rectTransform.pivot = new Vector2(0.5f, 1f);
            rectTransform.sizeDelta = new Vector2(0, 115f);
            rectTransform.anchoredPosition = Vector2.zero;
        }

        IEnumerator IRewardFlow()
        {
            m_closeButtonLabel.text = Localizations.I.Translate("OK_BUTTON_TEXT");
            m_closeButton.gameObject.SetActive(false);
            // The list needs at least one sprite, because frame 0 is read before the loop. For
            // example, an animation time of 1 with 10 frames shows each frame for 0.1 s.
            var animationSprites = m_lootboxSprites.GetSpriteListByRewardBracket(Rewards.Bracket);
            m_lootboxImage.sprite = animationSprites[0];
            SoundFX.I.PlayLootboxOpenSound();
            for (int i = 0; i < animationSprites.Count; i++)
            {
                m_lootboxImage.sprite = animationSprites[i];
                yield return new WaitForSeconds(m_animationTime / animationSprites.Count);
            }

            //Yield before currency animation
            yield return new WaitForSeconds(m_delayBeforeCurrency);

            // Each IShowReward returns only after its balance has changed, so the credits happen
            // in the order coins, metal, diamonds.
            yield return IShowReward(Currencies.I.Coins, Rewards.Rewards.softCurrencies.coins, TextUtils.Coin, m_coinTextX);
            yield return IShowReward(Currencies.I.Metal, Rewards.Rewards.softCurrencies.metal, TextUtils.Metal, m_metalTextX);
            yield return IShowReward(Currencies.I.Diamonds, Rewards.Rewards.diamonds, TextUtils.Diamond, m_diamondTextX);

            //Yield after the animation
            yield return new WaitForSeconds(m_delayAfterFlow);

            // Deactivating this object here also stops its coroutines, and the close button stays
            // hidden on this path.
            if (Rewards.GrantCar)
            {
                // Prepare the nextScreen for the rewards
                m_nextScreen.Car = Rewards.Rewards.car;

                // Activate the rewards screen, and remove this GO
                m_nextScreen.gameObject.SetActive(true);
                gameObject.SetActive(false);
            }
            else
            {
                m_closeButton.SetActive(true);
            }
        }

        IEnumerator IShowReward(Currencies.Currency currency, int amount, string spriteID, int targetX)
        {
            // A zero amount skips both the animation and the balance change; any other value,
            // including a negative one, goes through.
            if (amount == 0)
                yield break;
            string rewardString = TextUtils.IntToCurrency(amount) + spriteID;
            // CoroutineWithData runs ISpawnReward and keeps its final yielded value, the label's
            // RectTransform, in result.
            var cor = new CoroutineWithData<RectTransform>(this, ISpawnReward(rewardString));
            yield return cor.Coroutine;

            yield return new WaitForSeconds(m_rewardShowDelay);

            var rewardTransform = cor.result;
            // The wait below matches the tween duration, so the label is destroyed once it reaches
            // the currency text position.
            LeanTween.move(rewardTransform, GetCurrencyTextPosition(targetX), m_stage2Duration)
                .setEase(LeanTweenType.easeInCubic);
            yield return new WaitForSeconds(m_stage2Duration);

            Destroy(rewardTransform.gameObject);
            // IgnoreLimits chooses between ChangeBalanceNoPrompt and ChangeBalance for the same
            // amount.
            if(Rewards.IgnoreLimits)
            {
                currency.ChangeBalanceNoPrompt(amount);
            }
            else
            {
                currency.ChangeBalance(amount);
            }
        }

        IEnumerator ISpawnReward(string rewardString)
        {
            // A fresh label is built in code for every reward, using a font size of 60.
            var rewardObject = new GameObject("Reward");
            var text = rewardObject.AddComponent<TMPro.TextMeshProUGUI>();
            text.fontSize = 60;
            text.text = rewardString;
            rewardObject.transform.SetParent(transform);
            ((RectTransform) rewardObject.transform).anchoredPosition = GetRewardStartPosition();
            ((RectTransform) rewardObject.transform).sizeDelta = m_rewardBoxSize;
            // The label starts tilted by m_initialRewardAngle. The rotation by the negative angle
            // over stage 1 brings it back upright as it moves to m_rewardShowPosition.
            rewardObject.transform.rotation = Quaternion.Euler(0, 0, m_initialRewardAngle);
            rewardObject.transform.localScale = Vector3.one;

            LeanTween.move((RectTransform) rewardObject.transform, m_rewardShowPosition, m_stage1Duration)
                .setEase(LeanTweenType.easeOutCubic);
            LeanTween.rotateAroundLocal((RectTransform) rewardObject.transform, Vector3.forward, -m_initialRewardAngle,
                m_stage1Duration);

            yield return new WaitForSeconds(m_stage1Duration);
            // This must stay the last yield, because CoroutineWithData takes the final yielded
            // value as its result.
            yield return (RectTransform) rewardObject.transform;
        }

        Vector2 GetCurrencyTextPosition(int x)
        {
            // The y value is 960 minus the box height minus the offset. For example, a box height
            // of 100 with an offset of 20 gives 840.
            float y = REFERENCE_SCREEN_HEIGHT / 2f - m_rewardBoxSize.y - m_currencyTextYOffset;
            return new Vector2(x, y);
        }

        Vector2 GetRewardStartPosition()
        {
            // Calculate the top of the lootbox relative to the center 
            Vector2 lootboxCenter = ((RectTransform) m_lootboxImage.transform).anchoredPosition;
            // This shifts the lootbox position by the pivot's distance from center, scaled by
            // 1920. For example, a pivot y of 0 and an anchoredPosition y of 200 give 200 - 0.5 *
            // 1920 = -760.
            float pivotDelta = 0.5f - ((RectTransform) m_lootboxImage.transform).pivot.y;
            lootboxCenter.y -= pivotDelta * REFERENCE_SCREEN_HEIGHT;
            return lootboxCenter;
        }

        public void Close()
        {
            // Deactivating stops any running flow. Re-enabling restarts it from the first sprite
            // frame through OnEnable.
            gameObject.SetActive(false);
        }
    }
}
