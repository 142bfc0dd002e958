/*
 * Plays the merge screen for two cars. On enable it spawns a display for each car, both using the
 * original car's sprite, hides the result text and close button, and starts a coroutine. The
 * coroutine posts the merge request at once and slides the second display onto the first, then
 * removes it. It then waits for the server reply, applies the returned car data and roster
 * changes, and fades in a success, evolve or failure message along with the close button. Close
 * deactivates the object, which triggers OnDisable to destroy the remaining displays.
 */
using System;
using System.Collections;
using Localizations = Shared.Localization.Localizations;
using Player = Shared.Logic.Player;
using Shared.Cars;
using Shared.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Base.UI
{
    public class CarMergeResult : MonoBehaviour
    {
        /// <summary>
        /// Both cars must be assigned before the object is enabled, because OnEnable and the
        /// coroutine read them straight away.
        /// </summary>
        [NonSerialized] public Car OriginalCar;
        [NonSerialized] public Car VictimCar;

        [SerializeField] GameObject m_closeButton = null;
        
        [SerializeField] UI.CarList.Car m_carPrefab = null;
        [SerializeField] CarSprites m_carSprites = null;
        [SerializeField] Vector2 m_carBackgroundSize;
        [SerializeField] Vector2 m_carImageSize;
        [SerializeField] Vector2 m_originalCarPosition;
        [SerializeField] Vector2 m_victimCarPosition;

        [SerializeField] TextMeshProUGUI m_resultText = null;

        [SerializeField] float m_delayBeforeStartMove;
        [SerializeField] float m_carMoveDuration;
        [SerializeField] float m_delayBeforeShowResult;
        
        [SerializeField] float m_delayBeforeShowText;
        [SerializeField] float m_textShowAnimDuration;
        
        [SerializeField] Color m_successColor;
        [SerializeField] Color m_failureColor;
        [SerializeField] Color m_evolveColor;

        [SerializeField] TextMeshProUGUI m_heading = null;
        private UI.CarList.Car m_originalCarObject = null;
        private UI.CarList.Car m_victimCarObject = null;

        void OnEnable()
        {
            m_heading.text = Localizations.I.Translate("CAR_MERGE_HEADER");
            m_closeButton.GetComponentInChildren<TextMeshProUGUI>().text = Localizations.I.Translate("OK_BUTTON_TEXT");
            
            // The second display reuses this sprite, so both displays show the original car's
            // model.
            var sprite = m_carSprites.GetSpriteByName(OriginalCar.Model.Name);
            
            m_originalCarObject = CreateCar(m_originalCarPosition);
            m_originalCarObject.SetSprite(sprite);
            m_originalCarObject.CarData = OriginalCar;

            m_victimCarObject = CreateCar(m_victimCarPosition);
            m_victimCarObject.SetSprite(sprite);
            m_victimCarObject.CarData = VictimCar;

            m_resultText.gameObject.SetActive(false);
            
            m_closeButton.SetActive(false);
            
            StartCoroutine(IMergeFlow());
        }

        void OnDisable()
        {
            Destroy(m_originalCarObject.gameObject);
            m_originalCarObject = null;

            // The coroutine may already have destroyed the second display and nulled the field
            // after its slide animation, so it is destroyed here only if it still exists.
            if (m_victimCarObject != null)
            {
                Destroy(m_victimCarObject.gameObject);
                m_victimCarObject = null;
            }
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Anchors and pivot are set to the top centre, so the given position is an offset from the
        /// top middle of this panel.
        /// </summary>
        UI.CarList.Car CreateCar(Vector2 position)
        {
            var spawnedCar = Instantiate(m_carPrefab, transform);
            
            var carTransform = ((RectTransform) spawnedCar.transform);
            carTransform.anchorMin = new Vector2(.5f, 1f);
            carTransform.anchorMax = new Vector2(.5f, 1f);
            carTransform.pivot = new Vector2(.5f, 1f);
            carTransform.anchoredPosition = position;
            
            spawnedCar.AdjustSize(m_carBackgroundSize, m_carImageSize);
            spawnedCar.HideDurability();
            spawnedCar.CanMakeDefending = false;
            return spawnedCar;
        }
        
        IEnumerator IMergeFlow()
        {  
            // The request is sent before any animation, so the network round trip overlaps the
            // motion; the flow only blocks on it after the slide and result delay.
            var request = Server.Server.Post("cars/merge", new PairBody<string, string>(OriginalCar.ID, VictimCar.ID));
            var mergeOp = request.SendWebRequest();

            // Rarity and stars are captured before the car is updated from the reply, so the
            // upgrade animation and the evolve check can compare the old values with the new ones.
            var originalRarity = OriginalCar.Rarity;
            var originalStars = OriginalCar.Stars;
            
            Shared.Analytics.Analytics.CarsMerged(OriginalCar, VictimCar);
            
            yield return new WaitForSeconds(m_delayBeforeStartMove);
            
            LeanTween.move((RectTransform)m_victimCarObject.transform, m_originalCarPosition, m_carMoveDuration).setEase(LeanTweenType.easeInSine);
            
            // Waiting exactly the tween duration lets the second display be destroyed once it
            // reaches the original car's position.
            yield return new WaitForSeconds(m_carMoveDuration);
            
            Destroy(m_victimCarObject.gameObject);
            m_victimCarObject = null;
            
            yield return new WaitForSeconds(m_delayBeforeShowResult);
            
            yield return mergeOp;

            var result = Server.Server.ParseResponse<MergeResult>(request);

            // The defender is moved to the surviving car before the second car is removed from the
            // player.
            if (Player.DefendingCar == VictimCar)
                Player.DefendingCar = OriginalCar;
            
            OriginalCar.Update(result.car);
            Player.RemoveCar(VictimCar);
            FindObjectOfType<GarageWindow>().Refresh();

            if (result.success)
            {
                yield return m_originalCarObject.IShowUpgrade(originalRarity, originalStars);
                
                yield return new WaitForSeconds(m_delayBeforeShowText);
                
                // A successful merge that changed rarity is reported as an evolution, and any
                // other success as a plain success.
                if (OriginalCar.Rarity != originalRarity)
                {
                    m_resultText.text = Localizations.I.Translate("CAR_MERGE_RESULT_EVOLVE");
                    // The colour starts transparent, and the tween at the end of the flow fades it
                    // to opaque.
                    m_resultText.color = m_evolveColor.MakeTransparent();
                }
                else
                {
                    m_resultText.text = Localizations.I.Translate("CAR_MERGE_RESULT_SUCCESS");
                    m_resultText.color = m_successColor.MakeTransparent();
                }
            }
            else
            {
                m_resultText.text = Localizations.I.Translate("CAR_MERGE_RESULT_FAILURE");
                m_resultText.color = m_failureColor.MakeTransparent();
            }
            
            m_resultText.gameObject.SetActive(true);
            
            m_closeButton.SetActive(true);
            // The button's graphic starts fully transparent and fades to full alpha over the same
            // duration as the text.
            m_closeButton.GetComponent<Graphic>().color = new Color(1, 1, 1, 0);
            LeanTween.value(m_resultText.gameObject, v => m_resultText.color = v, m_resultText.color, m_resultText.color.MakeOpaque(), m_textShowAnimDuration);
            LeanTween.alpha((RectTransform)m_closeButton.transform, 1f, m_textShowAnimDuration);
        }

        /// <summary>
        /// This is the shape of the server reply: whether the merge succeeded, and the car data
        /// applied to the original car.
        /// </summary>
        struct MergeResult
        {
            public bool success;
            public Communication.Structs.Car car;
        }
    }
}
