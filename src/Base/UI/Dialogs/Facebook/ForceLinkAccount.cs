/*
 * Confirmation dialog for linking Facebook when local progress will be given up: confirming logs
 * an analytics event and asks FacebookManager for an access token. On a token it stores Facebook
 * as the login method in PlayerPrefs and loads the LoadingScreen scene, and on failure it logs and
 * shows the linking error box. Start only fills the four labels, and both buttons hide the dialog
 * at once.
 */
using Shared.Analytics;
using Shared.Effects;
using Shared.External;
using Shared.Localization;
using TMPro;
using UnityEngine;
using Facebook.Unity;

namespace Base.UI.Dialogs.Facebook
{
    public class ForceLinkAccount : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI m_headerText = null;
        
        [SerializeField]
        private TextMeshProUGUI m_warning = null;
        
        [SerializeField]
        private TextMeshProUGUI m_linkButtonLabel = null;
        
        [SerializeField]
        private TextMeshProUGUI m_cancelButtonLabel = null;
        
        void Start()
        {
            m_headerText.text = Localizations.I.Translate("FACEBOOK_FORCELINK_HEADER");
            m_warning.text = Localizations.I.Translate("FACEBOOK_FORCELINK_DESCRIPTION");
            m_linkButtonLabel.text = Localizations.I.Translate("FACEBOOK_FORCELINK_BUTTON_FORCELINK");
            m_cancelButtonLabel.text = Localizations.I.Translate("FACEBOOK_FORCELINK_BUTTON_CANCEL");
        }

        public void CloseWindow()
        {
            gameObject.SetActive(false);
        }

        public void ForceLink()
        {
            Debug.Log("Linking Facebook account, discarding local progress");

            // The analytics event is sent before the token request, so it counts every
            // confirmation, whether or not a token comes back.
            Analytics.FacebookForceLinkEvent();
            
            // The scene reloads only once a token arrives; a failed token request shows the
            // linking error.
            FacebookManager.GetAccessToken(token =>
            {
                PlayerPrefs.SetInt("LoginMethod", (int)Shared.PlayFab.PlayFabManager.LoginMethod.Facebook); // Has to be set before reload

                TransitionHandler.I.LoadScene("LoadingScreen");
            },
            () => OnLinkError(FacebookManager.Error.LoginFailed));
            
            gameObject.SetActive(false);
        }

        private void OnLinkError(FacebookManager.Error error)
        {
            Debug.LogErrorFormat("Error linking Facebook account: {0}", error);
            MessageBox.Show("FACEBOOK_LINKING_ERROR");
        }
    }
}
