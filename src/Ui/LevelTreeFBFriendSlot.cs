/*
 * Shows a player portrait at a level: either the friend image or the "you" image, depending on
 * whether the given user is the current user. Awake hides both images. SetPosition copies pivot,
 * anchors and x from a placeholder. TryShowFriendSlot sets the profile texture on one material
 * copy shared by both images. ShowFloatingUsername relies on TryShowFriendSlot having run, because
 * it reads the stored user and flag. GetFacebookFriend returns the first friend whose max level
 * equals the id, or null.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Titan.Ui
{
	public class LevelTreeFBFriendSlot : MonoBehaviour
	{
		[SerializeField] private Image friendSlot = default;
		[SerializeField] private Image youSlot = default;
		[SerializeField] private RectTransform floatingUsernameOriginPositionYou = default;
		[SerializeField] private RectTransform floatingUsernameOriginPosition = default;

		private Material slotMaterial;
		private int friendImage_propertyId;
		private Texture2D friendImageNullReplacement;
		private bool isFriend;
		private Managers.FacebookUser fbUser;

		public LevelTreeFBFriendSlot()
        {

        }

		private void Awake()
		{
			friendSlot.gameObject.SetActive(false);
			youSlot.gameObject.SetActive(false);
			friendImageNullReplacement = Texture2D.whiteTexture;
		}

		/// <summary>
		/// Copies the material once and gives the copy to both images, so setting the texture
		/// changes this slot only and not the shared asset.
		/// </summary>
		private void InitializeMaterial()
		{
			if (slotMaterial == null)
			{
				slotMaterial = Instantiate(friendSlot.material); ;
				friendSlot.material = slotMaterial;
				youSlot.material = slotMaterial;
				friendImage_propertyId = Shader.PropertyToID("_FBImage");
			}
		}

		public void SetPosition(RectTransform placeholder)
		{
			Vector2 pivot = placeholder.pivot;
			friendSlot.rectTransform.pivot = pivot;
			youSlot.rectTransform.pivot = pivot;

			Vector2 min = placeholder.anchorMin;
			Vector2 max = placeholder.anchorMax;
			friendSlot.rectTransform.anchorMin = min;
			friendSlot.rectTransform.anchorMax = max;

			youSlot.rectTransform.anchorMin = min;
			// Only x comes from the placeholder; each image keeps its current y.
			Vector2 pos = placeholder.anchoredPosition;
			youSlot.rectTransform.anchorMax = max;

			Vector2 anchorPos = friendSlot.rectTransform.anchoredPosition;
			anchorPos.x = pos.x;
			friendSlot.rectTransform.anchoredPosition = anchorPos;
			anchorPos = youSlot.rectTransform.anchoredPosition;
			anchorPos.x = pos.x;
			youSlot.rectTransform.anchoredPosition = anchorPos;

			floatingUsernameOriginPosition.anchoredPosition = Vector3.zero;
			floatingUsernameOriginPositionYou.anchoredPosition = Vector3.zero;
		}

		public void HideSlot()
		{
			friendSlot.gameObject.SetActive(false);
			youSlot.gameObject.SetActive(false);
		}

		public void TryShowFriendSlot(Managers.FacebookUser fbUser)
		{
			this.fbUser = fbUser;
			InitializeMaterial();
			// A user without a profile image gets a plain white texture instead.
			if (fbUser.ProfileImage == null)
			{
				slotMaterial.SetTexture(friendImage_propertyId, friendImageNullReplacement);
			}
			else
			{
				slotMaterial.SetTexture(friendImage_propertyId, fbUser.ProfileImage);
			}
			// Comparing ids with the signed-in user decides which of the two images is shown.
			isFriend = Managers.FacebookManager.Instance.CurrentUser.FacebookId != fbUser.FacebookId;
			friendSlot.gameObject.SetActive(isFriend);
			youSlot.gameObject.SetActive(!isFriend);
		}

		public void ShowFloatingUsername(Match.ScoreController controller)
		{
			Vector3 pos = isFriend ? floatingUsernameOriginPosition.position : floatingUsernameOriginPositionYou.position;
			controller.StartNewScoreAnimation(pos, fbUser.GetUserNameLocalized());
		}

		public Managers.FacebookUser GetFacebookFriend(int levelId)
		{
			List<Managers.FacebookUser> friends = Managers.FacebookManager.Instance.FacebookFriends;
			Managers.FacebookUser fbFriend = null;
			if (friends != null)
			{
				for (int i = 0; i < friends.Count; i++)
				{
					Managers.FacebookUser user = friends[i];
					if (user.MaxLevel == levelId)
					{
						fbFriend = user;
						break;
					}
				}
			}
			return fbFriend;
		}
	}
}
