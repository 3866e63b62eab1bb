/*
 * Shows one leaderboard row. SetUserStats shows the wrapper and fills the user's name, rank,
 * highest level, star total and profile picture, and ClearPanel hides the row again. Awake gives
 * the row its own material copy, so each row holds its own picture texture.
 */
using UnityEngine;
using UnityEngine.UI;
using Titan.Managers;
using Titan.Localization;
using Titan.DialogStates;
namespace Titan.Ui
{
    public class FacebookLeaderboardPlayerSlot : MonoBehaviour
    {
        #region Reference Variables
        [SerializeField]
        private GameObject contentWrapper;
        [SerializeField]
        private Text userName;
        [SerializeField]
        private Text userRank;
        [SerializeField]
        private Text userLevel;
        [SerializeField]
        private Text userStars;
        [SerializeField]
        private Image userImage;
        [SerializeField]
        private Image panelImage;
        [SerializeField]
        private Sprite youImageSprite;
        [SerializeField]
        private Sprite youPanelSprite;
        [SerializeField]
        private Sprite friendImageSprite;
        [SerializeField]
        private Sprite friendPanelSprite;
        [SerializeField]
        private LocalizationFontType contentFontType = LocalizationFontType.Font_2;
        #endregion

        private int fbImage_propertyId;

        #region Monobehaviour methods
        private void Awake()
        {
            userImage.material = Instantiate(userImage.material);
            fbImage_propertyId = Shader.PropertyToID("_FBImage");
        }
        #endregion

        #region Public Methods
        public void SetUserStats(FacebookUser user, int rank)
        {
            Font f = LocalizationManager.Get(contentFontType);
            userName.font = f;

            contentWrapper.SetActive(true);

            user.GetAndSetUserNameLocalized(userName);

            // The rank is shown as given, followed by a period; for example, 3 becomes "3.".
            userRank.text = rank + ".";
            int userCurrentMaxLevel = user.MaxLevel;

            // Levels of 0 or below show as 0. Stars are shown only when the level is positive and
            // the total is not negative; otherwise 0 is shown.
            string displayMaxLevel = userCurrentMaxLevel > 0 ? userCurrentMaxLevel.ToString() : "0";
            userLevel.text = displayMaxLevel;

            int userTotalStars = user.Stars;

            if (userCurrentMaxLevel > 0 && userTotalStars >= 0)
            {
                userStars.text = userTotalStars.ToString(); //TotalStars
            }
            else
            {
                userStars.text = "0"; //TotalStars
            }
            //UserImage
            userImage.material.SetTexture(fbImage_propertyId, user.ProfileImage);

            // The row of the signed-in user, matched by Facebook ID, gets the "you" sprites. Every
            // other user gets the friend sprites.
            bool isFriend = user.FacebookId != FacebookManager.Instance.CurrentUser.FacebookId;
            if (isFriend)
            {
                userImage.sprite = friendImageSprite;
                panelImage.sprite = friendPanelSprite;
            }
            else
            {
                userImage.sprite = youImageSprite;
                panelImage.sprite = youPanelSprite;
            }
        }


        public void ClearPanel()
        {
            contentWrapper.SetActive(false);
        }
        #endregion
    }
}
