/*
 * Plays the opening of a lootbox. It asks the server to open the box, steps through the box's
 * animation frames, then flies each nonzero currency reward as floating text from the box to the
 * currency bar and credits it on arrival. Coins, metal and diamonds are shown one after another,
 * never at the same time. When the sequence ends, the object hides itself and hands the car part
 * of the rewards to the next screen, whose activation starts that screen's own flow.
 */
using System.Collections;
using System.Collections.Generic;
using Base.Communication.Structs;
using Newtonsoft.Json;
using Server;
using Shared.Analytics;
using Shared.Logic;
using Shared.UI;
using Shared.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Lootbox = Shared.Logic.Lootbox;

namespace Base.UI
{
    public class LootboxCurrencyGain : MonoBehaviour
    {
        /// <summary>
        /// Must be set before the object is enabled, since enabling starts the flow that reads its
        /// type and sends its ID.
        /// </summary>
        public Lootbox Box;

        /// <summary>
        /// Height of the reference layout in pixels, used to turn pivot offsets and the top of the
        /// layout into anchored positions.
        /// </summary>
        private const int REFERENCE_SCREEN_HEIGHT = 1920;

        [SerializeField] private CurrencyBar m_currencyBarPrefab;
        [SerializeField] private Image m_lootboxImage;
        [SerializeField] private LootboxSprites m_lootboxSprites;
        [SerializeField] private float m_animationTime;
        [SerializeField] private float m_delayBeforeCurrency;
        /// <summary>
        /// Corresponds to the actual pixel size of the popup text
        /// </summary>
        [SerializeField] private Vector2 m_rewardBoxSize;
        [SerializeField] private float m_initialRewardAngle;
        [SerializeField] private Vector2 m_rewardShowPosition;
        [SerializeField] private float m_stage1Duration;
        [SerializeField] private float m_rewardShowDelay;

        /// <summary>
        /// Horizontal value in screen space pixels for the coin indicator in the CurrencyBar; should be the horizontal center of the area
        /// </summary>
        [SerializeField] private int m_coinTextX;
        [SerializeField] private int m_metalTextX;
        [SerializeField] private int m_diamondTextX;
        /// <summary>
        /// Vertical offset value in screen space pixels; applied to the bottom of the CurrencyBar
        /// </summary>
        [SerializeField] private float m_currencyTextYOffset;
        [SerializeField] private float m_stage2Duration;
        [SerializeField] private float m_delayAfterFlow;
        [SerializeField] private LootboxCar m_nextScreen;

        private CurrencyBar m_currencyBar;

        private void Start()
        {
            // The bar is built once here, while the reward flow in OnEnable reruns on every
            // activation.
            CreateCurrencyBar();
        }

        private void OnEnable()
        {
            StartCoroutine(IRewardFlow());
        }

        private void CreateCurrencyBar()
        {
            // Stretched across the full width at 115 high, with a top-center pivot at position
            // zero, so it sits flush against the top edge.
            m_currencyBar = Instantiate(m_currencyBarPrefab, transform);
            RectTransform rt = (RectTransform)m_currencyBar.transform;
            rt.anchorMin = new Vector2(0, 1);
            rt.anchorMax = new Vector2(1, 1);
            rt.pivot = new Vector2(0.5f, 1);
            rt.sizeDelta = new Vector2(0, 115);
            rt.anchoredPosition = Vector2.zero;
        }

        private IEnumerator IRewardFlow()
        {
            List<Sprite> animationSprites = m_lootboxSprites.GetSpriteList(Box.Type);
            // Shows the first frame while the open request is still pending.
            m_lootboxImage.sprite = animationSprites[0];
            UnityWebRequest request = Server.Server.Post("lootboxes/open", new { id = Box.ID });
            yield return request.SendWebRequest();
            // The rewards parsed here drive every later step, including the car handed to the next
            // screen.
            var rewards = Server.Server.ParseResponse<LootboxRewards>(request);
            Analytics.LootboxOpenedEvent(Box, rewards);
            
            Audio.SoundFX.I.PlayLootboxOpenSound();
            
            for (int i = 0; i < animationSprites.Count; i++)
            {
                m_lootboxImage.sprite = animationSprites[i];
                // Each frame holds for an equal share of m_animationTime, for example 1.2 s over
                // 12 frames gives 0.1 s per frame.
                yield return new WaitForSeconds(m_animationTime / animationSprites.Count);
            }

            yield return new WaitForSeconds(m_delayBeforeCurrency);
            yield return IShowReward(Currencies.I.Coins, rewards.softCurrencies.coins, TextUtils.Coin, m_coinTextX);
            yield return IShowReward(Currencies.I.Metal, rewards.softCurrencies.metal, TextUtils.Metal, m_metalTextX);
            yield return IShowReward(Currencies.I.Diamonds, rewards.diamonds, TextUtils.Diamond, m_diamondTextX);
            yield return new WaitForSeconds(m_delayAfterFlow);
            gameObject.SetActive(false);
            // Car must be assigned before activation, because LootboxCar reads it in the coroutine
            // that its OnEnable starts.
            m_nextScreen.Car = rewards.car;
            m_nextScreen.gameObject.SetActive(true);
        }

        private IEnumerator IShowReward(Currencies.Currency currency, int amount, string spriteID, int targetX)
        {
            // A zero amount shows no text and leaves the balance unchanged, so the next currency
            // starts at once.
            if (amount == 0)
            {
                yield break;
            }

            string rewardString = TextUtils.IntToCurrency(amount, false, 100) + spriteID;
            // Runs the first stage and waits for it to finish; the spawned text's RectTransform
            // comes back through cor.result.
            var cor = new CoroutineWithData<RectTransform>(this, ISpawnReward(rewardString));
            yield return cor.Coroutine;
            yield return new WaitForSeconds(m_rewardShowDelay);

            RectTransform rewardTransform = cor.result;
            LeanTween.move(rewardTransform, GetCurrencyTextPosition(targetX), m_stage2Duration)
                .setEase(LeanTweenType.easeInCubic);
            yield return new WaitForSeconds(m_stage2Duration);
            Destroy(rewardTransform.gameObject);
            // The amount is credited only after the text reaches the bar and is destroyed, so the
            // shown balance changes as the text lands.
            currency.ChangeBalanceNoPrompt(amount);
        }

        private IEnumerator ISpawnReward(string rewardString)
        {
            // Built in code with a fixed font size of 60, and sized by m_rewardBoxSize below.
            GameObject rewardObject = new GameObject("Reward");
            TextMeshProUGUI text = rewardObject.AddComponent<TextMeshProUGUI>();
            text.fontSize = 60;
            text.text = rewardString;

            rewardObject.transform.SetParent(transform);
            ((RectTransform)rewardObject.transform).anchoredPosition = GetRewardStartPosition();
            ((RectTransform)rewardObject.transform).sizeDelta = m_rewardBoxSize;
            // Starts tilted by m_initialRewardAngle; the rotation tween below turns it back by the
            // same angle, so it ends upright at m_rewardShowPosition.
            rewardObject.transform.rotation = Quaternion.Euler(0f, 0f, m_initialRewardAngle);
            rewardObject.transform.localScale = Vector3.one;
            LeanTween.move((RectTransform)rewardObject.transform, m_rewardShowPosition, m_stage1Duration)
                .setEase(LeanTweenType.easeOutCubic);
            LeanTween.rotateAroundLocal((RectTransform)rewardObject.transform, Vector3.forward, -m_initialRewardAngle,
                m_stage1Duration);
            yield return new WaitForSeconds(m_stage1Duration);

            // This last yielded value is the result that IShowReward picks up through
            // CoroutineWithData.
            yield return rewardObject.transform as RectTransform;
        }

        private Vector2 GetCurrencyTextPosition(int x)
        {
            // The target sits below the top of the reference layout by the reward box height plus
            // the offset, for example a box 80 high with offset 20 gives 960 - 80 - 20 = 860.
            float y = REFERENCE_SCREEN_HEIGHT / 2f - m_rewardBoxSize.y - m_currencyTextYOffset;
            return new Vector2(x, y);
        }

        private Vector2 GetRewardStartPosition()
        {
            var targetRect = m_lootboxImage.transform as RectTransform;
            var startPosition = targetRect.anchoredPosition;
            // Shifts the start by the lootbox image's pivot distance from center, scaled by the
            // reference height: pivot y 0 lowers it by 0.5 × 1920 = 960, while pivot y 0.5 leaves
            // it unchanged.
            var pivotDelta = 0.5f - targetRect.pivot.y;
            startPosition.y -= pivotDelta * REFERENCE_SCREEN_HEIGHT;
            return startPosition;
        }
    }
}
