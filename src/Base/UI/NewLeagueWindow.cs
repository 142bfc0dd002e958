/*
 * Celebrates reaching a new league. On every enable it fills the header, league name and prompt
 * from translations and the player's current league, then runs a short fireworks and scale-in
 * reveal. Closing hands control back to the race result screen to show loot.
 */
using Server;
using Shared.Analytics;
using Shared.Localization;
using Shared.Logic;
using Shared.UI;
using Shared.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Base.UI
{
    public class NewLeagueWindow : MenuWindow
    {
        [SerializeField] private TextMeshProUGUI m_headerText;
        [SerializeField] private TextMeshProUGUI m_leagueText;
        [SerializeField] private TextMeshProUGUI m_continueText;

        [SerializeField] private Image m_leagueImage;
        [SerializeField] private LeagueSprites m_leagueSprites;

        [SerializeField] private GameObject m_fireworksParticles;

        private const float ParticlesDuration = 2f;

        private void OnEnable()
        {
            m_headerText.text = Localizations.I.Translate("LEAGUE_NEW").ToUpper();
            // The translation key is built from the league's enum name in uppercase, so each
            // league needs a matching LEAGUE_ entry; the sprite below is indexed by the same
            // enum's integer value.
            m_leagueText.text = Localizations.I.Translate("LEAGUE_" + Player.League.ToString().ToUpper());
            m_continueText.text = Localizations.I.Translate("TAP_TO_CONTINUE").ToUpper();
            m_leagueImage.sprite = m_leagueSprites.sprites[(int) Player.League];
            StartCoroutine(IShowParticlesAndScaleText());
        }

        private void OnDisable()
        {
            // Switching the fireworks off here means the coroutine's SetActive(true) turns them on
            // again at the next enable.
            m_fireworksParticles.SetActive(false);
        }

        private System.Collections.IEnumerator IShowParticlesAndScaleText()
        {
            m_headerText.gameObject.SetActive(false);
            m_leagueText.gameObject.SetActive(false);
            m_continueText.gameObject.SetActive(false);
            m_leagueImage.gameObject.SetActive(false);

            m_fireworksParticles.SetActive(true);
            yield return new WaitForSeconds(.1f);
            Audio.SoundFX.I.PlayNewLeagueSound();
            // The scale animations are started while the elements are still hidden; the elements
            // are shown one frame later, once the scaling has begun.
            m_headerText.ScaleTextOverTime(.2f, .3f);
            m_leagueText.ScaleTextOverTime(.2f, .3f);
            m_continueText.ScaleTextOverTime(.2f, .3f);
            m_leagueImage.gameObject.ScaleSizeOverTime(.2f, .3f);
            yield return null;
            m_headerText.gameObject.SetActive(true);
            m_leagueText.gameObject.SetActive(true);
            m_continueText.gameObject.SetActive(true);
            m_leagueImage.gameObject.SetActive(true);
        }

        public void Close()
        {
            // Needs a RaceResultScreen in the scene; its loot display is started before this
            // window hides itself.
            FindObjectOfType<RaceResultScreen>().ShowLoot();
            gameObject.SetActive(false);
        }
    }
}
