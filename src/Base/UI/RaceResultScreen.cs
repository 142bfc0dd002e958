using System.Collections;
using Shared.Localization;
using Shared.Logic;
using Shared.Tutorial;
using Shared.UI;
using Shared.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Base.UI
{
    /// <summary>
    /// Shown in the Base scene after a duel: the rating change, the new rating and league, then a
    /// new league's celebration if one was reached, then the loot. It sits at
    /// Canvas/Content/RaceResultScreen and stays active until the loot dialogs are closed.
    /// </summary>
    public class RaceResultScreen : MonoBehaviour
    {
        [SerializeField] private GameObject m_resultPanel;
        [SerializeField] private TextMeshProUGUI m_headerText;
        [SerializeField] private TextMeshProUGUI m_ratingText;
        [SerializeField] private TextMeshProUGUI m_leagueText;
        [SerializeField] private TextMeshProUGUI m_continueText;
        [SerializeField] private Image m_leagueImage;
        [SerializeField] private LeagueSprites m_leagueSprites;
        [SerializeField] private NewLeagueWindow m_newLeagueWindow;
        [SerializeField] private Dialogs.Loot m_lootDialog;
        [SerializeField] private Dialogs.Lootbox m_lootboxDialog;

        private Communication.Structs.RaceResult m_result;
        private bool m_reachedNewLeague;

        /// <summary>
        /// Takes the server's answer to the race: the player's rating, league and raced car are
        /// brought up to date and the result is shown.
        /// </summary>
        public void ShowRaceResult(Communication.Structs.RaceResult result)
        {
            m_result = result;
            m_reachedNewLeague = (League)result.league > Player.League;

            Player.Rating = result.rating;
            Player.League = (League)result.league;

            // The car comes back worn by the race; a car lent by the tutorial is not the player's.
            var car = result.car._id == null ? null : Player.Cars.Find(c => c.ID == result.car._id);
            car?.Update(result.car);

            gameObject.SetActive(true);
            m_resultPanel.SetActive(true);

            m_headerText.text = Localizations.I.Translate(result.ratingChange > 0 ? "RACE_YOU_WIN" : result.ratingChange < 0 ? "RACE_YOU_LOSE" : "RACE_RESULT_HEADER").ToUpper();
            m_ratingText.text = Localizations.I.Translate("RACE_RESULT_RATING", TextUtils.Trophy, TextUtils.GetRewardText(result.ratingChange, 100), result.rating);
            m_leagueText.text = Localizations.I.Translate("LEAGUE_" + Player.League.ToString().ToUpper());
            m_leagueImage.sprite = m_leagueSprites.GetSprite(Player.League);
            m_continueText.text = Localizations.I.Translate("TAP_TO_CONTINUE").ToUpper();

            if (TutorialManager.I)
            {
                // The tutorial's texts after the race depend on whether it brought a box: the first
                // two races are expected to, the third is not.
                bool gotBox = result.reward.lootbox != null;
                Shared.Tutorial.Tutorial.ShowAlternativeText = TutorialManager.I.CurrentMatch < 3 ? !gotBox : gotBox;

                StartCoroutine(IAdvanceTutorial());
            }
        }

        /// <summary>
        /// Bound to the result panel: shows the new league first if one was reached, else the loot.
        /// </summary>
        public void Continue()
        {
            m_resultPanel.SetActive(false);

            if (m_reachedNewLeague)
            {
                // The league window calls ShowLoot when it is closed.
                m_newLeagueWindow.gameObject.SetActive(true);
            }
            else
            {
                ShowLoot();
            }
        }

        /// <summary>
        /// Shows the duel's reward, which the server has already credited; the screen closes once
        /// the loot dialogs are closed.
        /// </summary>
        public void ShowLoot()
        {
            m_resultPanel.SetActive(false);

            if (m_result.reward.IsNothing)
            {
                Finish();
                return;
            }

            m_lootDialog.Reward = m_result.reward;
            m_lootDialog.gameObject.SetActive(true);
            StartCoroutine(IFinishAfterLoot());
        }

        private IEnumerator IFinishAfterLoot()
        {
            // The loot dialog hands over to the lootbox dialog when there is a box.
            yield return new WaitUntil(() => !m_lootDialog.gameObject.activeSelf && !m_lootboxDialog.gameObject.activeSelf);
            Finish();
        }

        private void Finish()
        {
            if (TutorialManager.I)
            {
                StartCoroutine(IAdvanceTutorialAndClose());
                return;
            }

            gameObject.SetActive(false);
        }

        private IEnumerator IAdvanceTutorialAndClose()
        {
            yield return IAdvanceTutorial();
            gameObject.SetActive(false);
        }

        /// <summary>
        /// The tutorial moves on when the result shows and again when it is done. The Base
        /// scene's tutorial may appear a frame after the result, so this waits for it.
        /// </summary>
        private IEnumerator IAdvanceTutorial()
        {
            yield return new WaitUntil(() => Shared.Tutorial.Tutorial.I != null);
            Shared.Tutorial.Tutorial.I.DialogAction();
        }
    }
}
