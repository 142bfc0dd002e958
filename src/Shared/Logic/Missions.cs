using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UI.Visuals;
using Shared.Localization;
using UnityEngine;

namespace Shared.Logic
{
    /// <summary>
    /// The mission events running now, one card each, and the one the player's car is in; also
    /// the missions' names and pictures.
    /// </summary>
    public class Missions : MonoBehaviour
    {
        public static Missions I { get; private set; }

        /// <summary>
        /// The mission the player has a car in; null when there is none.
        /// </summary>
        public static Mission? ActiveMission { get; set; }

        /// <summary>
        /// Null when the player has no car in a mission; negative once that mission has started.
        /// </summary>
        public static TimeSpan? TimeUntilMissionStarts =>
            ActiveMission == null ? (TimeSpan?)null : ActiveMission.Value.StartTime - ServerTime.Now;

        private static Mission[] s_current = new Mission[0];

        /// <summary>
        /// Each sprite is named after the mission it shows.
        /// </summary>
        [SerializeField] private List<Sprite> m_missionSprites = new List<Sprite>();
        [SerializeField] private MissionCard m_missionCardPrefab;
        [SerializeField] private Transform m_missionCardContent;

        private readonly List<MissionCard> m_cards = new List<MissionCard>();

        private struct MissionList
        {
            public Mission[] missions;
        }

        private void Awake()
        {
            I = this;
        }

        private void Start()
        {
            UpdateMissions();
        }

        private void OnDestroy()
        {
            if (I == this)
            {
                I = null;
            }
        }

        public static string GetMissionName(string name)
        {
            return Localizations.I.Translate("MISSION_" + name.ToUpperInvariant());
        }

        /// <summary>
        /// Null when no picture has that name.
        /// </summary>
        public static Sprite GetMissionSpriteByName(string name)
        {
            return I == null ? null : I.m_missionSprites.Find(s => s != null && s.name == name);
        }

        /// <summary>
        /// Fetches the running missions, takes the one with the player's car as the active one,
        /// and shows a card for each. Needs a Missions object in the scene to run on.
        /// </summary>
        public static void UpdateMissions()
        {
            if (I != null)
            {
                I.StartCoroutine(IUpdateMissions());
            }
        }

        private static IEnumerator IUpdateMissions()
        {
            var request = Server.Server.Get("missions");
            yield return request.SendWebRequest();
            var list = Server.Server.ParseResponse<MissionList>(request);
            request.Dispose();

            s_current = list.missions ?? new Mission[0];
            ActiveMission = s_current.Where(m => m.Car != null).Select(m => (Mission?)m).FirstOrDefault();

            if (I != null)
            {
                I.ShowCurrentMissions();
            }
        }

        public void ShowCurrentMissions()
        {
            foreach (var card in m_cards)
            {
                if (card != null)
                {
                    Destroy(card.gameObject);
                }
            }
            m_cards.Clear();

            foreach (var mission in s_current)
            {
                MissionCard card = Instantiate(m_missionCardPrefab, m_missionCardContent);
                card.Mission = mission;
                m_cards.Add(card);
            }
        }
    }
}
