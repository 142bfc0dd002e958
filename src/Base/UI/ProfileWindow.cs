/*
 * Fills the profile menu window each time it is enabled. It uses the static Player state for name,
 * rating, league, league progress and car count, and the Statistics field for best car, race
 * counts and win percentage. Statistics must be assigned before the window is enabled, because
 * OnEnable reads it right away. ShowLapTimes then rebuilds one row per track record inside
 * m_statsArea, with names on the left and times on the right. It resizes the area and its parent
 * so that all rows fit.
 */
using System.Collections.Generic;
using Base.Communication.Structs;
using Race.Track;
using Shared.Localization;
using Shared.Logic;
using Shared.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Base.UI
{
	public class ProfileWindow : MenuWindow
	{
		[SerializeField]
		private TextMeshProUGUI m_nameText;
		[SerializeField]
		private TextMeshProUGUI m_ratingText;
		[SerializeField]
		private TextMeshProUGUI m_leagueText;
		[SerializeField]
		private TextMeshProUGUI m_leagueHeaderText;
		[SerializeField]
		private TextMeshProUGUI m_leagueProgressionText;
		[SerializeField]
		private TextMeshProUGUI m_ratingHeaderText;

		[SerializeField]
		private TextMeshProUGUI m_headerText;
		[SerializeField]
		private TextMeshProUGUI m_statsText;
		[SerializeField]
		private TextMeshProUGUI m_carsOwnedHeader;
		[SerializeField]
		private TextMeshProUGUI m_carsOwnedText;
		[SerializeField]
		private TextMeshProUGUI m_bestCarHeader;
		[SerializeField]
		private TextMeshProUGUI m_bestCarText;
		[SerializeField]
		private TextMeshProUGUI m_totalRacesHeader;
		[SerializeField]
		private TextMeshProUGUI m_totalRacesText;
		[SerializeField]
		private TextMeshProUGUI m_racesWonHeader;
		[SerializeField]
		private TextMeshProUGUI m_racesWonText;
		[SerializeField]
		private TextMeshProUGUI m_racesLostHeader;
		[SerializeField]
		private TextMeshProUGUI m_racesLostText;
		[SerializeField]
		private TextMeshProUGUI m_winPercentageHeader;
		[SerializeField]
		private TextMeshProUGUI m_winPercentageText;
		[SerializeField]
		private TextMeshProUGUI m_lapTimesHeader;
		
		[SerializeField]
		private Slider m_leagueProgressionSlider;
		[SerializeField]
		private Image m_leagueImage;
		[SerializeField]
		private LeagueSprites m_leagueSprites;

		[SerializeField]
		private TrackContainer m_tracks;

		[SerializeField]
		private RectTransform m_statsArea;
		[SerializeField]
		private int m_statsBaseHeight;
		[SerializeField]
		private int m_statsLineHeight;
		[SerializeField]
		private int m_statsFontSize;
		[SerializeField]
		private int m_statsHorizontalMargin;
		[SerializeField]
		private Vector2 m_headerSize;
		[SerializeField]
		private Vector2 m_valueSize;
		
		public Communication.Structs.PlayerStats Statistics;

		/// <summary>
		/// Gives an empty string when the stats hold no best car. Otherwise it looks the car up
		/// among the player's cars by ID and returns its model name.
		/// </summary>
		private string BestCarText
		{
			get
			{
				return Statistics.bestCar != null ? Shared.Logic.Player.GetCar(Statistics.bestCar).Model.Name : string.Empty;
			}
		}
		
		private void OnEnable()
		{
			m_headerText.text = Localizations.I.Translate("PROFILE_HEADER").ToUpper();
			m_nameText.text = Shared.Logic.Player.Name;
			m_ratingText.text = Shared.Logic.Player.RatingToString;

			// The league enum name, upper-cased, forms the key: a league named X is translated
			// from "LEAGUE_X".
			m_leagueText.text = Localizations.I.Translate("LEAGUE_" + Shared.Logic.Player.League.ToString().ToUpper());
			m_leagueImage.sprite = m_leagueSprites.GetSprite(Shared.Logic.Player.League);
			m_leagueHeaderText.text = Localizations.I.Translate("LEAGUE_HEADER");

			m_leagueProgressionText.text = Shared.Logic.Player.RatingToString + "/" + Shared.Logic.Player.NextLeagueRequirementToString;
			// The cast forces floating-point division, so 1200 out of 1500 fills the slider to 0.8
			// instead of truncating to 0.
			m_leagueProgressionSlider.value = (float)Shared.Logic.Player.Rating / Shared.Logic.Player.NextLeagueRequirement;
			m_ratingHeaderText.text = Localizations.I.Translate("RATING_HEADER");

			m_statsText.text = Localizations.I.Translate("PROFILE_STATS");
			m_carsOwnedHeader.text = Localizations.I.Translate("PROFILE_CARS_OWNED");
			m_carsOwnedText.text = Shared.Logic.Player.Cars.Count.ToString();
			m_bestCarHeader.text = Localizations.I.Translate("PROFILE_BEST_CAR");
			m_bestCarText.text = BestCarText;
				
			m_totalRacesHeader.text = Localizations.I.Translate("PROFILE_TOTAL_RACES");
			m_totalRacesText.text = Statistics.races.ToString();

			m_racesWonHeader.text = Localizations.I.Translate("PROFILE_RACES_WON");
			m_racesWonText.text = Statistics.victories.ToString();

			m_racesLostHeader.text = Localizations.I.Translate("PROFILE_RACES_LOST");
			// Losses are derived rather than stored: 20 races with 12 victories shows 8.
			m_racesLostText.text = (Statistics.races - Statistics.victories).ToString();
			
			m_winPercentageHeader.text = Localizations.I.Translate("PROFILE_WIN_PERCENTAGE");
			// WinFraction is scaled to a percentage with no decimals, so 0.6 shows as "60 %".
			m_winPercentageText.text = string.Format("{0:f0} %", 100f * Statistics.WinFraction);

			m_lapTimesHeader.text = Localizations.I.Translate("PROFILE_LAP_TIMES");
			ShowLapTimes();

		}

		/// <summary>
		/// Negative because rows hang down from the top edge. With a base of 40 and a line height
		/// of 30, row 2 sits at -100.
		/// </summary>
		private float GetLineY(int index)
		{
			return -(m_statsBaseHeight + index * m_statsLineHeight);
		}

		private void ShowLapTimes()
		{
			// One header and one value are created per track record, in the dictionary's
			// enumeration order, in place of the rows of the last opening.
			foreach (Transform row in m_statsArea) Destroy(row.gameObject);
			// Copies the dictionary values into a list so that each row can be placed by its
			// index.
			List<TrackRecords> records = new List<TrackRecords>(Statistics.trackRecords.Values);
			for (int i = 0; i < records.Count; i++)
			{
				TrackRecords record = records[i];
				
				// Track
				GameObject header = new GameObject("Header_" + i, typeof(RectTransform));
				TextMeshProUGUI headerText = header.AddComponent<TextMeshProUGUI>();
				RectTransform headerTransform = (RectTransform)header.transform;
				headerText.text = Localizations.I.Translate("TRACK_" + record.track);
				// The track name auto-sizes up to the stats font size so long names shrink, while
				// the time below uses a fixed size.
				headerText.enableAutoSizing = true;
				headerText.fontSizeMax = m_statsFontSize;
				headerText.alignment = TextAlignmentOptions.Left;
				// Passing false keeps the local values set below instead of preserving the world
				// position.
				headerTransform.SetParent(m_statsArea, false);
				headerTransform.localScale = Vector3.one;
					
				// Top-left anchor and pivot make anchoredPosition measure from the area's top-left
				// corner.
				headerTransform.anchorMin = new Vector2(0,1);
				headerTransform.anchorMax = new Vector2(0,1);
				headerTransform.pivot = new Vector2(0,1);

				headerTransform.anchoredPosition = new Vector2(m_statsHorizontalMargin, GetLineY(i));
				headerTransform.sizeDelta = m_headerSize;

				// Time
				GameObject value = new GameObject("Value_" + i, typeof(RectTransform));
				TextMeshProUGUI valueText = value.AddComponent<TextMeshProUGUI>();
				RectTransform valueTransform = (RectTransform)value.transform;
				// fastestLap is in seconds: 83.5 shows as "1:23.500".
				valueText.text = System.TimeSpan.FromSeconds(record.fastestLap).ToString(@"m\:ss\.fff");
				valueText.fontSize = m_statsFontSize;
				valueText.alignment = TextAlignmentOptions.Left;
				valueTransform.SetParent(m_statsArea, false);
				valueTransform.localScale = Vector3.one;
					
				// Top-right anchor and pivot, with a negative x margin, inset the time from the
				// right edge.
				valueTransform.anchorMin = new Vector2(1,1);
				valueTransform.anchorMax = new Vector2(1,1);
				valueTransform.pivot = new Vector2(1,1);
				
				valueTransform.anchoredPosition = new Vector2(-m_statsHorizontalMargin, GetLineY(i));
				valueTransform.sizeDelta = m_valueSize;
			}
			
			Vector2 statAreaSize = m_statsArea.sizeDelta;
			statAreaSize.y = m_statsBaseHeight + records.Count * m_statsLineHeight;
			m_statsArea.sizeDelta = statAreaSize;

			((RectTransform) m_statsArea.parent).sizeDelta = new Vector2(0f, statAreaSize.y);
		}
	}
}
