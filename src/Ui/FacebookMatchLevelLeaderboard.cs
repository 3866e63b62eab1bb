/*
 * Shows a horizontally scrolling per-level score board for the logged-in Facebook user and their
 * friends. GetInstance builds it once as a singleton, and SetParentResetPositionAndRefreshFriends
 * reparents it and slides it in each time it is shown. TryAddFriend and CreateSlot add to the
 * players and slots lists together, and TryRemoveSlots removes from both. Each Update requests
 * every slot user's score for the current level; each LateUpdate refreshes images, hides slots
 * that are not ready, re-sorts by score when any score changed, and resizes the scroll content.
 * When Facebook is not initialized or not logged in, only the unconnected panel is shown.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Titan.Managers;
using Facebook.Unity;

namespace Titan.Ui
{
    public class FacebookMatchLevelLeaderboard : MonoBehaviour
    {
        public enum UiAction
        {
            Invite,
            Connect,
        }

        /// <summary>
        /// The single shared board. Once it is set, later GetInstance calls return it and ignore
        /// their prefab argument.
        /// </summary>
        private static FacebookMatchLevelLeaderboard instance;

        [SerializeField]
        private float animationDuration = 1f;
        [SerializeField]
        private float positionCurveMultiplier = 1f;
        [SerializeField]
        private GameObject fbUnconnectedRoot;
        [SerializeField]
        private UiButton connectButton;
        [SerializeField]
        private UiButton inviteButton;
        [SerializeField]
        private UiButton inviteButtonWhenNoScores;
        [SerializeField]
        private FacebookLevelScorePlayerSlot slotPrefab;
        [SerializeField]
        private ScrollRect scrollRect;
        [SerializeField]
        private RectTransform contentRectTransform;
        [SerializeField]
        private AnimationCurve positionCurve;

        /// <summary>
        /// Slot views in display order. After any score change, LateUpdate replaces this list with
        /// a copy sorted by descending score.
        /// </summary>
        private List<FacebookLevelScorePlayerSlot> slots;
        /// <summary>
        /// Users that already have a slot, used by TryAddFriend to skip duplicates. It is added to
        /// and removed from in step with slots, but only slots is ever reordered.
        /// </summary>
        private List<FacebookUser> players;

        private bool isAnimating;
        /// <summary>
        /// Progress of the show animation from 0 to 1. Update advances it with unscaled time, so
        /// the slide still runs while Time.timeScale is 0.
        /// </summary>
        private float normalizedTime;
        private RectTransform rectTransform;
        /// <summary>
        /// Set once the current user has a slot, so neither Initialize nor a later logged-in show
        /// adds a second one.
        /// </summary>
        private bool isCurrentPlayerAdded;
        /// <summary>
        /// The current user's slot, assigned in CreateSlot. SetParentResetPositionAndRefreshFriends
        /// reads it, so the current user must already have been added by then.
        /// </summary>
        private FacebookLevelScorePlayerSlot youSlot;

        /// <summary>
        /// Instantiates the prefab and runs Initialize on it only on the first call.
        /// </summary>
        public static FacebookMatchLevelLeaderboard GetInstance(FacebookMatchLevelLeaderboard prefab)
        {
            if (instance == null)
            {
                instance = Instantiate(prefab);
                instance.Initialize();
            }

            return instance;
        }

        /// <summary>
        /// Binds the three buttons to UiAction values and creates the empty lists. If already
        /// logged in, it adds the current user first, so that slot exists before any friend's.
        /// </summary>
        public void Initialize()
        {
            inviteButton.BindEvent(UiButtonEventType.OnPointerClick, UiAction.Invite);
            inviteButtonWhenNoScores.BindEvent(UiButtonEventType.OnPointerClick, UiAction.Invite);
            connectButton.BindEvent(UiButtonEventType.OnPointerClick, UiAction.Connect);

            rectTransform = GetComponent<RectTransform>();

            slots = new List<FacebookLevelScorePlayerSlot>();
            players = new List<FacebookUser>();

            if (FB.IsInitialized && FB.IsLoggedIn)
            {
                TryAddFriend(FacebookManager.Instance.CurrentUser);
                isCurrentPlayerAdded = true;
            }
        }

        public void SetParentResetPositionAndRefreshFriends(Transform parent)
        {
            rectTransform.SetParent(parent);
            rectTransform.localScale = Vector3.one;

            // Zeroing the horizontal offsets pins the left and right edges to the new parent's
            // anchors, while the vertical offsets are kept.
            rectTransform.offsetMin = new Vector2(0, rectTransform.offsetMin.y);
            rectTransform.offsetMax = new Vector2(0, rectTransform.offsetMax.y);

            ResetPosition();

            if (FB.IsInitialized && FB.IsLoggedIn)
            {
                scrollRect.gameObject.SetActive(true);
                inviteButtonWhenNoScores.gameObject.SetActive(true);

                fbUnconnectedRoot.SetActive(false);

                // The user may have logged in after Initialize ran, so the current user's slot is
                // added here on the first logged-in show.
                if (!isCurrentPlayerAdded)
                {
                    TryAddFriend(FacebookManager.Instance.CurrentUser);
                    isCurrentPlayerAdded = true;
                }

                scrollRect.horizontalNormalizedPosition = 0f;

                // youSlot is set by this point, because the current user was added either in
                // Initialize or just above.
                youSlot.RefreshUserName();

                // With false, existing slots are kept and only friends not yet listed are added.
                RefreshFriends(false);
            }
            else
            {
                scrollRect.gameObject.SetActive(false);
                inviteButtonWhenNoScores.gameObject.SetActive(false);

                fbUnconnectedRoot.SetActive(true);
            }

            // The slide-in plays whether or not the user is logged in.
            PlayShowAnimation();
        }

        /// <summary>
        /// When friendsRemoved is true, it first drops slots whose users left the friend list. It
        /// then adds missing friends and refreshes every slot's displayed name.
        /// </summary>
        public void RefreshFriends(bool friendsRemoved)
        {
            if (friendsRemoved)
            {
                TryRemoveSlots();
            }

            TryAddFriends();

            RefreshUsernames();
        }

        private void RefreshUsernames()
        {
            int count = slots.Count;
            for (int i = 0; i < count; ++i)
            {
                slots[i].RefreshUserName();
            }
        }

        private void TryAddFriends()
        {
            List<FacebookUser> fbUsers = FacebookManager.Instance.FacebookFriends;

            if (fbUsers != null)
            {
                // Add friends that are not already in the list
                for (int i = 0; i < fbUsers.Count; ++i)
                {
                    TryAddFriend(fbUsers[i]);
                }
            }
        }

        /// <summary>
        /// Presence is checked with players.Contains, so a user already in the list gets no second
        /// slot.
        /// </summary>
        private void TryAddFriend(FacebookUser fbUser)
        {
            int currentLevelId = LevelManager.Instance.CurrentLevelId;

            if (!players.Contains(fbUser))
            {
                players.Add(fbUser);
                CreateSlot(fbUser);
            }
        }

        /// <summary>
        /// Walks backwards so that RemoveAt does not shift indices still to be visited. While a
        /// friend list exists, the current user's slot is kept. With a null friend list, every
        /// slot, the current user's included, is destroyed and both lists are emptied.
        /// </summary>
        private void TryRemoveSlots()
        {
            List<FacebookUser> fbUsers = FacebookManager.Instance.FacebookFriends;

            if (fbUsers != null)
            {
                int slotCount = slots.Count;
                for (int i = slotCount - 1; i >= 0; --i)
                {
                    var fbUser = slots[i].FacebookUser;
                    if (!fbUsers.Contains(fbUser) && fbUser != FacebookManager.Instance.CurrentUser)
                    {
                        players.Remove(fbUser);
                        Destroy(slots[i].gameObject);
                        slots.RemoveAt(i);
                    }
                }
            }
            else
            {
                int slotCount = slots.Count;
                for (int i = slotCount - 1; i >= 0; --i)
                {
                    Destroy(slots[i].gameObject);
                }

                players.Clear();
                slots.Clear();
            }
        }

        /// <summary>
        /// Restarts the slide from time 0; Update then moves the board along positionCurve.
        /// </summary>
        public void PlayShowAnimation()
        {
            isAnimating = true;
            normalizedTime = 0f;

            ResetPosition();
        }

        /// <summary>
        /// Only y changes: it is set to the curve's start value times positionCurveMultiplier.
        /// </summary>
        public void ResetPosition()
        {
            Vector3 position = rectTransform.anchoredPosition;
            position.y = positionCurve.Evaluate(0f) * positionCurveMultiplier;
            rectTransform.anchoredPosition = position;
        }

        private void Update()
        {
            if (isAnimating)
            {
                Vector3 position = rectTransform.anchoredPosition;
                position.y = positionCurve.Evaluate(normalizedTime) * positionCurveMultiplier;
                rectTransform.anchoredPosition = position;

                // The check runs before the time advances, so the clamped end value is drawn on
                // one more frame before stopping. With animationDuration 1 and 0.6 s frames, time
                // goes 0, 0.6, then 1 (clamped from 1.2), and the frame that draws time 1 stops
                // the animation.
                if (normalizedTime == 1f)
                {
                    isAnimating = false;
                }
                else
                {
                    normalizedTime += Time.unscaledDeltaTime / animationDuration;

                    if (normalizedTime > 1f)
                    {
                        normalizedTime = 1f;
                    }
                }
            }

            // This runs every frame, animating or not. The current user's score comes from
            // RefreshCurrentUserLevelScore; every other user's is requested through GetLevelScore,
            // with the slot's RefreshUserScore as the callback.
            int playerCount = players.Count;
            int currentLevelId = LevelManager.Instance.CurrentLevelId;

            FacebookUser currentPlayer = FacebookManager.Instance.CurrentUser;

            for (int i = 0; i < playerCount; ++i)
            {
                var slot = slots[i];
                var slotUser = slot.FacebookUser;

                if (slotUser != currentPlayer)
                {
                    slotUser.GetLevelScore(currentLevelId, slot.RefreshUserScore);
                }
                else
                {
                    slot.RefreshCurrentUserLevelScore();
                }
            }
        }

        private void LateUpdate()
        {
            // Runs after Update's score requests each frame and keeps slot visibility, order and
            // content width in line with them.
            if (FB.IsInitialized && FB.IsLoggedIn)
            {
                int currentLevelId = LevelManager.Instance.CurrentLevelId;

                int playerCount = slots.Count;
                bool refreshOrder = false;
                for (int i = 0; i < playerCount; ++i)
                {
                    var slot = slots[i];
                    slot.RefreshUserImage();

                    int maxLevelId = slot.FacebookUser.MaxLevel;
                    // Users whose MaxLevel is below the current level get a score of -1, -1 and
                    // stay hidden. A slot is shown only when the level is reached and the slot
                    // reports its image and score ready.
                    bool levelIsReached = maxLevelId >= currentLevelId;
                    if (!levelIsReached)
                    {
                        slot.RefreshUserScore(-1, -1);
                    }

                    bool isImageAndScoreReady = levelIsReached && slot.IsImageAndScoreReady;

                    if (!slot.gameObject.activeSelf && isImageAndScoreReady)
                    {
                        slot.gameObject.SetActive(true);
                    }
                    else if (slot.gameObject.activeSelf && !isImageAndScoreReady)
                    {
                        slot.gameObject.SetActive(false);
                    }

                    // A single changed score is enough to trigger a re-sort of every slot.
                    refreshOrder = refreshOrder || slot.HasUserScoreChanged;
                }

                if (refreshOrder)
                {
                    // Sort slots by score
                    slots = slots.OrderByDescending(x => x.UserScore).ToList();

                    // Ranks are assigned from 0 in sorted order. Tied scores keep their previous
                    // relative order, because OrderByDescending is a stable sort.
                    for (int i = 0; i < playerCount; ++i)
                    {
                        var slot = slots[i];
                        slot.SetUserRank(i);
                    }

                    // Keeps the invite button as the content's last child after the reorder.
                    inviteButton.transform.SetAsLastSibling();
                }

                // Counting starts at 1, so the content is one 350-unit cell wider than the visible
                // slots. For example, 3 active slots give (4 × 350) + 40 = 1440.
                int activeSlotCount = 1;

                for (int i = 0; i < playerCount; ++i)
                {
                    if (slots[i].gameObject.activeSelf)
                    {
                        ++activeSlotCount;
                    }
                }

                float rectWidth = (activeSlotCount * 350) + 40; // 40 = left & right spacing
                Vector3 contentSize = contentRectTransform.sizeDelta;

                // The content is resized, and the scroll reset to the left end, only when the
                // width actually changes, so a steady board keeps the user's scroll position.
                if (contentSize.x != rectWidth)
                {
                    contentSize.x = rectWidth;
                    contentRectTransform.sizeDelta = contentSize;
                    scrollRect.horizontalNormalizedPosition = 0f;
                }

                // Any visible slot, the current user's included, swaps the large no-scores invite
                // button for the in-list one.
                bool hasFriends = activeSlotCount > 1;
                inviteButton.gameObject.SetActive(hasFriends);
                inviteButtonWhenNoScores.gameObject.SetActive(!hasFriends);
            }
            else
            {
                scrollRect.gameObject.SetActive(false);
                inviteButtonWhenNoScores.gameObject.SetActive(false);

                fbUnconnectedRoot.SetActive(true);
            }
        }

        /// <summary>
        /// Spawns a slot under the scroll content at the prefab's scale, binds it to the user and
        /// appends it unsorted; LateUpdate sorts it once a score changes.
        /// </summary>
        private FacebookLevelScorePlayerSlot CreateSlot(FacebookUser fbUser)
        {
            FacebookLevelScorePlayerSlot slot = Instantiate(slotPrefab, contentRectTransform);
            slot.transform.localScale = slotPrefab.transform.localScale;

            slot.SetUser(fbUser);
            slots.Add(slot);

            if (fbUser == FacebookManager.Instance.CurrentUser)
            {
                youSlot = slot;
            }

            return slot;
        }
    }
}
