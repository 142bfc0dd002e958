using Shared.Localization;
using TMPro;
using UnityEngine;

namespace Base.UI.Dialogs
{
    /// <summary>
    /// The one message dialog of the scene, a direct child "MessageBox" of the overlay canvas so it
    /// shows over every window. It shows a translated text until OK is tapped.
    /// </summary>
    public class MessageBox : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI m_text;
        [SerializeField] private TextMeshProUGUI m_okLabel;

        /// <summary>
        /// Shows the text of key, with args formatted into it; a message already showing is
        /// replaced.
        /// </summary>
        public static void Show(string key, params object[] args)
        {
            string text = Localizations.I.Translate(key, args);

            var overlayCanvas = GameObject.FindWithTag("OverlayCanvas");
            var messageBox = overlayCanvas == null ? null : overlayCanvas.transform.Find("MessageBox")?.GetComponent<MessageBox>();
            if (messageBox == null)
            {
                // A scene without the dialog, such as a race, only logs the message.
                Debug.LogWarning("Message: " + text);
                return;
            }

            messageBox.m_text.text = text;
            messageBox.m_okLabel.text = Localizations.I.Translate("OK_BUTTON_TEXT");
            messageBox.gameObject.SetActive(true);
            // Drawn over the windows opened after it.
            messageBox.transform.SetAsLastSibling();
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }
    }
}
