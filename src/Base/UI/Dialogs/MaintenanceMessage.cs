/*
 * Maintenance countdown dialog: Show finds the MaintenanceMessage object under the object tagged
 * Canvas, hands it the maintenance start and activates it. Start then translates the title and OK
 * label and refreshes the message text once a second with the time left until that start.
 */
using System;
using Shared.Localization;
using Shared.Utilities;
using TMPro;
using UnityEngine;

namespace Base.UI.Dialogs
{
    public class MaintenanceMessage : MonoBehaviour
    {
        /// <summary>
        /// Subtracted from DateTime.UtcNow, so a UTC value gives the correct remaining time.
        /// </summary>
        [NonSerialized]
        public DateTime MaintenanceStart;

        [SerializeField]
        private TextMeshProUGUI m_heading = null;
        
        [SerializeField]
        private TextMeshProUGUI m_text = null;

        [SerializeField]
        private TextMeshProUGUI m_okLabel = null;

        void Start()
        {
            InvokeRepeating(nameof(UpdateRemainingTime), 0f, 1f);

            m_heading.text = Localizations.I.Translate("MAINTENANCE_TITLE");
            m_okLabel.text = Localizations.I.Translate("OK_BUTTON_TEXT");
        }

        public static void Show(DateTime maintenanceStart)
        {
            var canvas = GameObject.FindWithTag("Canvas");
            var maintenanceMessage = canvas.transform.Find("Content/MaintenanceMessage").gameObject;
            var message = maintenanceMessage.GetComponent<MaintenanceMessage>();
            // Set before SetActive so the value is in place when Start runs its first update.
            message.MaintenanceStart = maintenanceStart;
            maintenanceMessage.SetActive(true);
        }
        
        public void Close()
        {
            gameObject.SetActive(false);
        }

        private void UpdateRemainingTime()
        {
            m_text.text = Localizations.I.Translate(
                "MAINTENANCE_MESSAGE", 
                TimeUtils.TimeSpanToString(MaintenanceStart - DateTime.UtcNow)
            );
        }
        
    }
}
