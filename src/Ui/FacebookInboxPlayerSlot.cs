/*
 * Shows one inbox row for an incoming life request or a received life. SetUserStats stores the
 * request and looks up the friend. It then fills the picture, the two text lines, the matching
 * heart icon and the button label, and shows the row. ClearPanel hides the row again. Both methods
 * change DialogState_Inbox.NumberOfRequestsShow only when the wrapper's active state actually
 * flips, so the counter matches the number of rows shown. Awake binds the action button and gives
 * the row its own material copy.
 */
using UnityEngine;
using UnityEngine.UI;
using Titan.DialogStates;
using Titan.Localization;
using Facebook.Unity;
using Titan.Managers;

namespace Titan.Ui
{
    public class FacebookInboxPlayerSlot : MonoBehaviour
    {
        #region Reference Variables
        [SerializeField]
        private GameObject contentWrapper;
        [SerializeField]
        private GameObject heartAsked;
        [SerializeField]
        private GameObject heartRecieved;
        [SerializeField]
        private UiButton btn_Action;
        [SerializeField]
        private Text txt_button;
        [SerializeField]
        private Text txt_name;
        [SerializeField]
        private Text txt_description;
        [SerializeField]
        private Image userImage;
        [SerializeField]
        private LocalizationFontType contentFontType = LocalizationFontType.Font_2;
        #endregion

        #region Private variables
        private FacebookRequestType requestType;
        private FacebookUserRequest request;
        private int fbImage_propertyId;

        private string ASKED_FOR_LIFE = "FACEBOOK_USER_ASKED_FOR_LIFE";
        private string SENT_YOU_A_LIFE = "FACEBOOK_USER_SEND_YOU_LIFE";

        private string BUTTON_SEND = "GENERIC_SEND";
        private string BUTTON_ACCEPT = "GENERIC_ACCEPT";
        #endregion

        #region Properties
        public FacebookRequestType RequestType { get { return requestType; } }
        public FacebookUserRequest Request { get { return request; } }
        #endregion
        #region Monobehaviour methods
        private void Awake()
        {
            btn_Action.BindEvent(UiButtonEventType.OnPointerClick, this);
            userImage.material = Instantiate(userImage.material);
            fbImage_propertyId = Shader.PropertyToID("_FBImage");
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// With emptySlot, only the fonts are set. If the friend is not found, the request is
        /// stored but the wrapper is not activated.
        /// </summary>
        public void SetUserStats(FacebookUserRequest request, bool emptySlot = false)
        {
            txt_button.font = LocalizationManager.Get(contentFontType);
            txt_description.font = txt_button.font;
            if (emptySlot)
                return;
            this.request = request;
            requestType = request.RequestType;

            FacebookUser fbUser = FacebookManager.Instance.GetFacebookFriend(request.UserId);

            if (fbUser == null)
                return;
            //Set userImage
            userImage.material.SetTexture(fbImage_propertyId, fbUser.ProfileImage);

            //Set text
            LocalizationParser_ASKED_SEND(request, fbUser, txt_name, txt_description);

            //Set ActionButton
            if (requestType == FacebookRequestType.requestLife)
            {
                heartAsked.SetActive(true);
                heartRecieved.SetActive(false);

                //Set Button
                txt_button.text = LocalizationManager.Get(BUTTON_SEND);
            }
            else if (requestType == FacebookRequestType.sendLife)
            {
                heartAsked.SetActive(false);
                heartRecieved.SetActive(true);

                //Set Button
                txt_button.text = LocalizationManager.Get(BUTTON_ACCEPT);
            }

            if (!contentWrapper.activeSelf)
                DialogState_Inbox.NumberOfRequestsShow++;
            contentWrapper.SetActive(true);
        }
        /// <summary>
        /// Splits the localized text at its first line break. The first line, with &lt;n&gt;
        /// replaced by the user name, goes to the name field, and the rest goes to the description.
        /// The localized text is expected to contain a line break. The key is chosen from the
        /// requestType field that SetUserStats sets, not from the request parameter.
        /// </summary>
        private void LocalizationParser_ASKED_SEND(FacebookUserRequest request, FacebookUser user, Text text_name, Text text_description)
        {
            string userName = user.GetUserNameLocalized();
            string localizedText = string.Empty;
            if (requestType == FacebookRequestType.requestLife)
            {
                localizedText = LocalizationManager.Get(ASKED_FOR_LIFE);
            }
            else if (requestType == FacebookRequestType.sendLife)
            {
                localizedText = LocalizationManager.Get(SENT_YOU_A_LIFE);
            }

            int i = localizedText.IndexOf("\n");
            // The shared builder is cleared before use.
            Utility.StringBuilder.Length = 0;

            Utility.StringBuilder.Append(localizedText.Substring(0, i));
            Utility.StringBuilder.Replace("<n>", userName);
            text_name.text = Utility.StringBuilder.ToString();

            text_description.text = localizedText.Substring(i + 1);
        }
        /// <summary>
        /// Re-applies the friend's picture, for example once it has loaded. Without a stored
        /// request, a known friend and an image, the current texture is kept.
        /// </summary>
        public void SetImage()
        {
            if (request != null)
            {
                FacebookUser user = FacebookManager.Instance.GetFacebookFriend(request.UserId);

                if (user != null && user.ProfileImage != null)
                {
                    userImage.material.SetTexture(fbImage_propertyId, user.ProfileImage);
                }
            }
        }
        /// <summary>
        /// Uses activeInHierarchy, so a row under a hidden parent counts as not shown.
        /// </summary>
        public bool UserShown()
        {
            return contentWrapper.activeInHierarchy;
        }
        public void ClearPanel()
        {
            if (contentWrapper.activeSelf)
                DialogState_Inbox.NumberOfRequestsShow--;
            contentWrapper.SetActive(false);
        }
        #endregion
    }
}
