using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine.Purchasing.Security;
using Server;
using Shared.Logic;
using Shared.External;
using Shared.Android;
using Shared.Effects;

namespace Shared.PlayFab
{
    public class PlayFabManager : MonoBehaviour
    {
        public static PlayFabManager I = null;
        /// <summary>
        /// When set true before login, forces the first-time path (server registration) even for an
        /// existing account; RunFTUE clears it again.
        /// </summary>
        public static bool ShouldRunFTUE = false;
        /// <summary>
        /// Set only after possessions have loaded from the game server, on both the returning and
        /// the first-time path.
        /// </summary>
        public static bool ReadyToPlay = false;

        public enum LoginMethod
        {
            Auto,
            Facebook
        }

        public delegate void NetworkError();

        public static event NetworkError OnNetworkError;
        /// <summary>
        /// Set from the stored login method in Awake before the login itself completes, and updated
        /// by the link and unlink calls when they succeed.
        /// </summary>
        public static bool LinkedToFacebook { get; private set; }

        private static System.Action<PlayFabError> m_onFbLinkError;
        private static System.Action<PlayFabError> m_onFbUnlinkError;
        private static System.Action<PlayFabError> m_onStoreError;
        private static System.Action<PlayFabError> m_onCatalogError;
        private static System.Action<PlayFabError> m_onMarketplaceError;
        private static System.Action<PlayFabError> m_onPosessionsError;
        private static System.Action<PlayFabError> m_onGrantAndLoadPosessionsError;
        private static System.Action m_onNetworkError;

        private void Awake()
        {
            if (PlayerPrefs.GetInt("EulaAccepted") == 0)
            {
                UnityEngine.SceneManagement.SceneManager.LoadScene("TermsOfServicePrompt");
                return;
            }

            // A newer instance replaces an older one by destroying the older one's whole game
            // object.
            if (I != null) DestroyImmediate(I.gameObject);
            I = this;
            DontDestroyOnLoad(gameObject);

            // The stored value defaults to Auto (0); any other stored value, not only Facebook,
            // takes the default branch.
            LoginMethod loginMethod = (LoginMethod)PlayerPrefs.GetInt("LoginMethod", (int)LoginMethod.Auto);
            switch (loginMethod)
            {
                case LoginMethod.Auto:
                {
                    FacebookManager.Init(null);
                    LinkedToFacebook = false;
                    // Logs in with the id supplied by PlayGamesManager as a custom id;
                    // CreateAccount makes PlayFab create the account on first use, which
                    // OnLoginSuccess sees as NewlyCreated.
                    PlayGamesManager.GetPlayerID((id) =>
                    {
                        LoginWithCustomIDRequest request = new LoginWithCustomIDRequest()
                        {
                            CustomId = id,
                            CreateAccount = true
                        };
                        PlayFabClientAPI.LoginWithCustomID(request, OnLoginSuccess, OnPlayFabError);
                    });
                    break;
                }
                default:
                {
                    FacebookManager.Init(() =>
                    {
                        FacebookManager.GetAccessToken((token) =>
                        {
                            LoginWithFacebookRequest request = new LoginWithFacebookRequest()
                            {
                                AccessToken = token.TokenString
                            };
                            PlayFabClientAPI.LoginWithFacebook(request, OnLoginSuccess, OnPlayFabError);
                        }, () =>
                        {
                            // If no Facebook access token is obtained, the application quits
                            // instead of logging in.
                            Application.Quit();
                        });
                    });
                    LinkedToFacebook = true;
                    break;
                }
            }
        }

        public static void SendDisplayName(string name, System.Action successCallback, System.Action<PlayFabError> errorCallback)
        {
            var request = new UpdateUserTitleDisplayNameRequest()
            {
                DisplayName = name
            };
            // Unlike most wrappers here, failures go to the caller's errorCallback rather than to
            // OnPlayFabError, so OnNetworkError is not raised.
            PlayFabClientAPI.UpdateUserTitleDisplayName(request, (result) =>
            {
                successCallback();
            }, errorCallback);
        }

        public static void LoadStore(System.Action<IList<StoreItem>> callback)
        {
            var request = new GetStoreItemsRequest()
            {
                StoreId = "Default"
            };
            // Always reads the store with id Default, and errors go to OnPlayFabError.
            PlayFabClientAPI.GetStoreItems(request, (result) =>
            {
                callback(result.Store);
            }, OnPlayFabError);
        }

        public static void LoadCatalog(System.Action<IList<CatalogItem>> callback)
        {
            var request = new GetCatalogItemsRequest();
            PlayFabClientAPI.GetCatalogItems(request, (result) =>
            {
                callback(result.Catalog);
            }, OnPlayFabError);
        }

        public static void ValidateGooglePlayPurchase(string receipt, string signature, System.Action callback)
        {
            var request = new ValidateGooglePlayPurchaseRequest()
            {
                ReceiptJson = receipt,
                Signature = signature
            };
            PlayFabClientAPI.ValidateGooglePlayPurchase(request, (result) =>
            {
                callback();
            }, OnPlayFabError);
        }

        public static void ValidateAppleAppStorePurchase(string receipt, UnityEngine.Purchasing.Product product, System.Action callback)
        {
            // Converts the localized price to whole cents, with the cast truncating toward zero:
            // 0.99 becomes 99, and 1.999 becomes 199.9 and then 199.
            int priceInCents = (int)(100.0M * product.metadata.localizedPrice);

            var request = new ValidateIOSReceiptRequest()
            {
                ReceiptData = receipt,
                PurchasePrice = priceInCents,
                CurrencyCode = product.metadata.isoCurrencyCode
            };
            PlayFabClientAPI.ValidateIOSReceipt(request, (result) =>
            {
                callback();
            }, OnPlayFabError);
        }

        public static void LinkFacebookAccount(Facebook.Unity.AccessToken accessToken, bool forceLink, System.Action callback, System.Action<PlayFabErrorCode> errorCallback)
        {
            var request = new LinkFacebookAccountRequest()
            {
                AccessToken = accessToken.TokenString,
                ForceLink = forceLink
            };
            // On success the flag is set before the callback runs; on failure only the error code
            // reaches the caller and OnNetworkError is not raised.
            PlayFabClientAPI.LinkFacebookAccount(request, (result) =>
            {
                LinkedToFacebook = true;
                callback();
            }, (error) =>
            {
                Debug.Log(error);
                errorCallback(error.Error);
            });
        }

        public static void UnlinkFacebookAccount(System.Action callback)
        {
            var request = new UnlinkFacebookAccountRequest();
            PlayFabClientAPI.UnlinkFacebookAccount(request, (result) =>
            {
                LinkedToFacebook = false;
                callback();
            }, OnPlayFabError);
        }
        
        void OnLoginSuccess(LoginResult result)
        {
            // Stored on Server.Server first, before either server coroutine below is started.
            Server.Server.SessionTicket = result.SessionTicket;
            Server.Server.PlayerID = result.PlayFabId;

            Debug.Log("Login successful");
            Debug.Log("Account created: " + result.NewlyCreated);

            // Example: a returning account with ShouldRunFTUE false loads possessions directly; a
            // newly created account, or any account while ShouldRunFTUE is true, registers first.
            if (!result.NewlyCreated && !ShouldRunFTUE)
            {
                // this account has connected with our servers
                StartCoroutine(IGetPossessions());
            }
            else
            {
                // new account
                RunFTUE();
            }

            // Runs right after the coroutine is started, without waiting for possessions or
            // registration to finish.
            IAP.IAPManager.Init();
        }

        void RunFTUE()
        {
            // Cleared first so a later login in the same session takes the returning path unless
            // the flag is set again.
            ShouldRunFTUE = false;
            RegisterToOurServer();
        }

        IEnumerator IGetPossessions()
        {
            yield return Server.Server.IGetPossessions();
            // The flag and the scene change follow only after the server coroutine has finished.
            ReadyToPlay = true;
            LoadMap();
        }

        static void OnPlayFabError(PlayFabError error)
        {
            Debug.Log(error);
            // Logs the error, then notifies subscribers; with no subscriber the event is skipped.
            if (OnNetworkError != null) OnNetworkError();
        }

        static void LoadMap()
        {
            // Only switches to Base from the loading screen, so a login finishing while another
            // scene is active changes no scene.
            if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "LoadingScreen")
            {
                TransitionHandler.I.LoadScene("Base");
            }
        }

        void RegisterToOurServer()
        {
            StartCoroutine(IRegisterToOurServer());
        }

        IEnumerator IRegisterToOurServer()
        {
            yield return Server.Server.IRegister();
            // Registration completes before possessions are fetched; the nested enumerator then
            // sets ReadyToPlay and loads the map, as on the returning path.
            yield return IGetPossessions();
        }

        static string GetDeviceID()
        {
            var unityPlayerCls = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            var playerActivityContext =
                unityPlayerCls.GetStatic<AndroidJavaObject>("currentActivity");

            var contentResolverObj = playerActivityContext.Call<AndroidJavaObject>("getContentResolver");
            var settingsSecureCls = new AndroidJavaClass("android.provider.Settings$Secure");
            var deviceId = settingsSecureCls.CallStatic<string>("getString", contentResolverObj, "android_id");

            return deviceId;
        }
    }
}
