/*
 * Shows one selectable friend entry in an ask-for-life or send-life list, with the friend's
 * localized name, profile picture and a checkmark that the caller toggles. Awake gives the slot
 * its own material copy and binds click events on its button to this slot. SetUser then activates
 * the slot, stores the Facebook ID and applies the picture.
 */
using UnityEngine;
using UnityEngine.UI;
using Titan.Managers;
using Titan.Localization;
using Titan.DialogStates;
namespace Titan.Ui
{
    public class FacebookAskSendLifePlayerSlot : MonoBehaviour
    {
        #region Reference Variables
        [SerializeField]
        private Text userName;
        [SerializeField]
        private Image userImage;
        [SerializeField]
        private Image checkMark;
        [SerializeField]
        private UiButton btn_user;
        [SerializeField]
        private LocalizationFontType contentFontType = LocalizationFontType.Font_2;

        #endregion

        #region Private Variables
        private string facebookID;
        private int fbImage_propertyId;
        private Texture2D noImageReplacement;
        #endregion

        #region Properties
        public string FacebookID { get { return facebookID; } }
        public Image CheckMark { get { return checkMark; } }
        #endregion

        #region Monobehaviour methods
        private void Awake()
        {
            // Copying the material keeps the texture set here from changing every other image that
            // shares the original material.
            userImage.material = Instantiate(userImage.material);
            fbImage_propertyId = Shader.PropertyToID("_FBImage");
            // The white texture stands in when a user has no profile image.
            noImageReplacement = Texture2D.whiteTexture;
            btn_user.BindEvent(UiButtonEventType.OnPointerClick, this);
        }
        #endregion

        #region Public Methods
        public void SetUser(FacebookUser user)
        {
            userName.font = LocalizationManager.Get(contentFontType);
            gameObject.SetActive(true);
            //Set Username
            user.GetAndSetUserNameLocalized(userName);
            facebookID = user.FacebookId;

            SetImage(user);
        }
        public void SetImage(FacebookUser user)
        {
            if (user.ProfileImage != null)
            {
                userImage.material.SetTexture(fbImage_propertyId, user.ProfileImage);
            }
            else
            {
                userImage.material.SetTexture(fbImage_propertyId, noImageReplacement);
            }
        }

        public void SetCheckmark(bool value)
        {
            checkMark.enabled = value;
        }
        #endregion
    }
}
