/*
 * Unlink dialog: Start fills three labels, and Unlink asks FacebookManager to unlink the account
 * and hides the dialog without waiting for the result. Only a success callback is passed; it logs
 * out of Facebook and reloads the LoadingScreen scene.
 */
using Shared.External;
using Shared.Effects;
using Shared.Localization;
using TMPro;
using UnityEngine;

namespace Base.UI.Dialogs.Facebook
{
    public class UnlinkAccount : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI m_headerText = null;
        
        [SerializeField]
        private TextMeshProUGUI m_description = null;
        
        [SerializeField]
        private TextMeshProUGUI m_unlinkButtonLabel = null;
        
        void Start()
        {
            m_headerText.text = Localizations.I.Translate("FACEBOOK_UNLINK_HEADER");
            m_description.text = Localizations.I.Translate("FACEBOOK_UNLINK_DESCRIPTION");
            m_unlinkButtonLabel.text = Localizations.I.Translate("FACEBOOK_UNLINK_BUTTON");
        }

        public void CloseWindow()
        {
            gameObject.SetActive(false);
        }

        public void Unlink()
        {
            Debug.Log("Unlinking Facebook account");

            FacebookManager.UnlinkFacebookAccount(() =>
            {
                // Logging out comes before the reload, so the next scene starts after the Facebook
                // session is closed.
                FacebookManager.LogOut();
                
                Debug.Log("Facebook account unlinked");
                TransitionHandler.I.LoadScene("LoadingScreen");
            });
            gameObject.SetActive(false);
        }
    }
}
