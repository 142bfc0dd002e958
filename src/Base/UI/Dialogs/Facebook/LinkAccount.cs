/*
 * First-time Facebook linking dialog: Start fills three labels, and Link asks FacebookManager to
 * link the account, then hides itself without waiting for the result. Success shows a completion
 * message box; an error either opens the force-link dialog held in m_forceLinkDialog or logs and
 * shows the generic linking error.
 */
using Shared.Effects;
using Shared.Localization;
using TMPro;
using UnityEngine;
using Shared.External;

namespace Base.UI.Dialogs.Facebook
{
    public class LinkAccount : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI m_headerText = null;
        
        [SerializeField]
        private TextMeshProUGUI m_description = null;
        
        [SerializeField]
        private TextMeshProUGUI m_linkButtonLabel = null;

        [SerializeField]
        private GameObject m_forceLinkDialog = null;
        
        void Start()
        {
            m_headerText.text = Localizations.I.Translate("FACEBOOK_LINK_HEADER");
            m_description.text = Localizations.I.Translate("FACEBOOK_LINK_DESCRIPTION");
            m_linkButtonLabel.text = Localizations.I.Translate("FACEBOOK_LINK_BUTTON");
        }

        public void CloseWindow()
        {
            gameObject.SetActive(false);
        }

        public void Link()
        {
            Debug.Log("Linking Facebook account");

            FacebookManager.LinkFacebookAccount(false, () =>
            {
                Debug.Log("Facebook account linked");
                MessageBox.Show("FACEBOOK_LINKING_COMPLETE");
            },
            OnLinkError);
            
            gameObject.SetActive(false);
        }

        private void OnLinkError(FacebookManager.Error error)
        {
            // An account already tied to a Facebook user is not reported as an error here; the
            // user is sent on to the force-link dialog, whose confirmation discards local
            // progress.
            if (error == FacebookManager.Error.ExistingFacebookUser)
            {
                m_forceLinkDialog.SetActive(true);
            }
            else
            {
                Debug.LogErrorFormat("Error linking Facebook account: {0}", error);
                MessageBox.Show("FACEBOOK_LINKING_ERROR");
            }
        }
    }
}
