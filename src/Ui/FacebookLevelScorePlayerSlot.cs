/*
 * Shows one row of a per-level friend score list. SetUser binds a Facebook user and picks the
 * "you" or friend frame. The score and the picture are refreshed separately, and
 * IsImageAndScoreReady is true only once a positive score and a loaded picture are both in place.
 * SetUserRank writes the displayed position and reorders the row among its siblings.
 */
using UnityEngine;
using UnityEngine.UI;
using Titan.Managers;
using Titan.Levels;
namespace Titan.Ui
{
    public class FacebookLevelScorePlayerSlot : MonoBehaviour
    {
        #region Reference Variables
        [SerializeField]
        private Text userRank;
        [SerializeField]
        private Text userName;
        [SerializeField]
        private Text userScore;
        [SerializeField]
        private Image userImage;
        [SerializeField]
        private Sprite youImageSprite;
        [SerializeField]
        private Sprite friendImageSprite;
        #endregion

        #region Private Variables
        private int fbImage_propertyId;
        private Material userImageMaterial;
        private int userScoreValue;
        private FacebookUser fbUser;

        private bool userImageReady;
        private bool userScoreReady;
        private bool userScoreChanged;
        #endregion

        #region Properties
        public int UserScore { get { return userScoreValue; } }
        public FacebookUser FacebookUser { get { return fbUser; } }
        public bool IsImageAndScoreReady { get { return userImageReady && userScoreReady; } }
        public bool HasUserScoreChanged { get { return userScoreChanged; } }
        #endregion

        #region Monobehaviour Methods
        private void Awake()
        {
            // The material copy is kept in a field so that OnDestroy can destroy it together with
            // the row.
            userImageMaterial = Instantiate(userImage.material);
            userImage.material = userImageMaterial;
            fbImage_propertyId = Shader.PropertyToID("_FBImage");
        }

        private void OnDestroy()
        {
            if (userImageMaterial != null)
            {
                Destroy(userImageMaterial);
            }
        }
        #endregion

        #region Public Methods
        public void SetUser(FacebookUser user)
        {
            fbUser = user;
            //UserName
            fbUser.GetAndSetUserNameLocalized(userName);

            bool isFriend = fbUser.FacebookId != FacebookManager.Instance.CurrentUser.FacebookId;
            if (isFriend)
            {
                userImage.sprite = friendImageSprite;
            }
            else
            {
                userImage.sprite = youImageSprite;
            }
        }

        /// <summary>
        /// Reads the signed-in player's best score for the current level. The breakout level uses
        /// StatsManager's MaxBreakoutLevels; other levels use the saved highScore. RefreshUserScore
        /// is called only when this differs from the shown value.
        /// </summary>
        public void RefreshCurrentUserLevelScore()
        {
            int currLevelId = LevelManager.Instance.CurrentLevelId;

            int currLevelHighScore = 0;
            if (currLevelId == LevelManager.Instance.BREAKOUT_LEVEL_ID)
            {
                currLevelHighScore = StatsManager.Instance.MaxBreakoutLevels;
            }
            else
            {
                LevelData levelData = PlayerManager.Instance.CurrentPlayer.GetLevelData(currLevelId);
                currLevelHighScore = levelData.highScore;
            }

            if (userScoreValue != currLevelHighScore)
            {
                RefreshUserScore(currLevelId, currLevelHighScore);
            }
        }

        public void RefreshUserName()
        {
            fbUser.GetAndSetUserNameLocalized(userName);
        }

        public void SetUserRank(int rank)
        {
            // rank is zero-based: 0 displays as 1 and becomes the first sibling, so the layout
            // order follows the rank.
            userRank.text = (rank + 1).ToString();
            transform.SetSiblingIndex(rank);
        }

        /// <summary>
        /// A score for any level other than the current one is stored and shown as -1. Only
        /// positive scores mark the score as ready, and each call sets userScoreChanged.
        /// </summary>
        public void RefreshUserScore(int levelId, int score)
        {
            if (levelId != LevelManager.Instance.CurrentLevelId)
            {
                score = -1;
            }
            userScoreValue = score;
            userScore.text = Utility.SpacingForNumbers(score.ToString());
            userScoreReady = score > 0;

            userScoreChanged = true;
        }

        public void RefreshUserImage()
        {
            // The image counts as ready only once the user's ProfileImage is present. Until then,
            // the old texture stays.
            userImageReady = fbUser.ProfileImage != null;
            if (userImageReady)
            {
                userImage.material.SetTexture(fbImage_propertyId, fbUser.ProfileImage);
            }
        }
        #endregion
    }

}
