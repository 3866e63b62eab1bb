/*
 * Shows an inbox of Facebook app requests from friends, where each slot either asks the player to
 * send a life or offers a life to accept. Entering the dialog asks FacebookManager for requests,
 * fills the slots and starts a slide-in animation of the bottom plate. Each update re-fills the
 * slots every second until all requests are shown, reloads slot images and advances the animation.
 * RefreshFacebookFriends keeps only requests from known friends and reuses, adds or hides slots to
 * match; SetContentSizeAndButtonText then sizes the scroll content and picks the bulk button
 * label. Slot clicks and the bulk button send lives, or delete accepted requests while energy is
 * below maximum.
 */
using System.Collections.Generic;
using Facebook.Unity;
using Titan.Managers;
using Titan.Ui;
using Titan.Localization;
using UnityEngine;
using UnityEngine.UI;
using Titan.GameStates;
using Firebase.Database;

namespace Titan.DialogStates
{
    public class DialogState_Inbox : DialogState
    {
        [SerializeField] private UiButton btn_close;
        [SerializeField] private UiButton btn_acceptSendAll;
        [SerializeField] private Text txt_button;
        [SerializeField] private RectTransform contentTransform;
        [SerializeField] private VerticalLayoutGroup content;
        [SerializeField] private ScrollRect scrollRect;
        [SerializeField] private FacebookInboxPlayerSlot prefab;

        // The text shown when there are no requests
        [SerializeField] private Text noMessages;

        // The image referencing the bottom plate
        [SerializeField] private Image img_bottomPlate;

        /// <summary>
        /// Height of one slot row; the content height is the number of active slots times this
        /// value.
        /// </summary>
        [SerializeField] private int contentElementSize = 200;

        [Header("Opening animation")]
        [SerializeField] private RectTransform bottomPlate;
        /// <summary>
        /// The base y positions; the scaled curve value is added to both offsets each frame.
        /// </summary>
        [SerializeField] private float bottomPlateOffset;
        [SerializeField] private RectTransform bottomPlateMask;
        [SerializeField] private float bottomPlateMaskOffset;
        [SerializeField] private AnimationCurve openingAnimationPositionCurve;
        [SerializeField] private float openingAnimationDuration = 0.5f;
        [SerializeField] private float openingAnimationCurveMultiplier = 1.0f;

        /// <summary>
        /// Runs from 0 to 1 over openingAnimationDuration seconds and is clamped at exactly 1.
        /// </summary>
        private float openingAnimationNormalizedTime = 0.0f;
        private bool isPlaying;

        //button logic stuff
        private bool accept, send;
        /// <summary>
        /// While false, the one-second timer keeps calling RefreshFacebookFriends.
        /// </summary>
        private bool allRequestsShown = false;

        //Number of requests shown (used for showing accurate button)
        private static int numberOfRequestsShown = 0;
        /// <summary>
        /// Shared across instances; this class only reads it, comparing it with the filtered
        /// request count.
        /// </summary>
        public static int NumberOfRequestsShow { get => numberOfRequestsShown; set => numberOfRequestsShown = value; }

        //Image refresh
        private float imageRefreshTimer;
        private const float IMAGE_REFRESH_COOLDOWN = 1f;

        //Slots and players
        private int minNumberOfSlots;
        private List<FacebookInboxPlayerSlot> playerSlots;

        /// <summary>
        /// Blocks opening the lives-full dialog twice from one bulk action; the next update clears
        /// it after refreshing the slots.
        /// </summary>
        private bool livesFullDialogOpened;


        enum DialogAction_Inbox { Close, AcceptSendAll }

        /// <summary>
        /// Localization keys for the bulk button label, chosen in SetContentSizeAndButtonText.
        /// </summary>
        const string ACCEPT_ALL = "GENERIC_ACCEPT_ALL";
        const string SEND_ALL = "GENERIC_SEND_ALL";
        const string ACCEPT_SEND_ALL = "FACEBOOK_ACCEPT_AND_SEND_ALL";

        [SerializeField] private LocalizationFontType buttonFontType = LocalizationFontType.Font_2;

        protected override void Awake()
        {
            base.Awake();

            //Register to button events
            btn_close.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_Inbox.Close);
            btn_acceptSendAll.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_Inbox.AcceptSendAll);

            // The count comes from content.transform but the children are read from
            // contentTransform, so both must refer to the same set of children.
            minNumberOfSlots = content.transform.childCount;
            playerSlots = new List<FacebookInboxPlayerSlot>(minNumberOfSlots);

            for (int i = 0; i < minNumberOfSlots; i++)
            {
                playerSlots.Add(contentTransform.GetChild(i).GetComponent<FacebookInboxPlayerSlot>());
                playerSlots[i].ClearPanel();
            }

        }

        public override void OnEnterDialogState()
        {
            base.OnEnterDialogState();
            
            txt_button.font = LocalizationManager.Get(buttonFontType);
            livesFullDialogOpened = false;
            // Slots are filled right away from whatever requests are already held; requests that
            // arrive later are picked up by the timed refresh while not all requests are shown.
            FacebookManager.Instance.GetAllAppRequests();
            RefreshFacebookFriends();

            imageRefreshTimer = IMAGE_REFRESH_COOLDOWN;

            openingAnimationNormalizedTime = 0.0f;
            // Places the plates at the curve's start value before the first frame so they don't
            // appear at their resting position.
            float pos = openingAnimationPositionCurve.Evaluate(0.0f) * openingAnimationCurveMultiplier;
            SetOpeningAnimationPosition(pos);
            isPlaying = true;
        }  

        public override void UpdateDialogState()
        {
            base.UpdateDialogState();
            
            // Once per second, slot images are reloaded and, until every request is shown, the
            // slots are rebuilt.
            if (imageRefreshTimer < 0.0f)
            {
                RefreshImages();

                if (!allRequestsShown)
                {
                    RefreshFacebookFriends();
                }
                
                imageRefreshTimer = IMAGE_REFRESH_COOLDOWN;
            }

            imageRefreshTimer -= Time.deltaTime;

            if (livesFullDialogOpened)
            {
                RefreshFacebookFriends();
                livesFullDialogOpened = false;
            }

            if (isPlaying)
            {
                float pos = openingAnimationPositionCurve.Evaluate(openingAnimationNormalizedTime) * openingAnimationCurveMultiplier;
                SetOpeningAnimationPosition(pos);

                // Exact comparison works because the time is clamped to 1.0f below, so one extra
                // frame draws the end pose and then stops. For example, with a 0.5 s duration at
                // 60 fps, each step is about 0.033, so the end is reached after about 30 frames.
                if (openingAnimationNormalizedTime == 1f)
                {
                    isPlaying = false;
                }
                else
                {
                    openingAnimationNormalizedTime += Time.deltaTime / openingAnimationDuration;

                    if (openingAnimationNormalizedTime > 1f)
                    {
                        openingAnimationNormalizedTime = 1.0f;
                    }
                }
            }
        }

        public override void HandleUiEvent(object data)
        {
            if (data is DialogAction_Inbox)
            {
                DialogAction_Inbox action = (DialogAction_Inbox)data;
                switch (action)
                {
                    case DialogAction_Inbox.Close:
                        {
                            GameManager.Instance.CloseCurrentDialog();
                            break;
                        }
                    case DialogAction_Inbox.AcceptSendAll:
                        {
                            HandleAcceptSendAllAction();
                            break;
                        }
                }
            }
            else if (data is FacebookInboxPlayerSlot)
            {
                FacebookInboxPlayerSlot slot = (FacebookInboxPlayerSlot)data;

                // A friend asked for a life, so one life is sent to that user alone, and the
                // request's own callback handles the result.
                if (slot.RequestType == FacebookRequestType.requestLife)
                {
                    List<string> sendLivesUserIds = new List<string> { slot.Request.UserId };
                    FacebookManager.Instance.SendLife(sendLivesUserIds, slot.Request.OnLifeSent);
                }
                else if (slot.RequestType == FacebookRequestType.sendLife)
                {
                    // Accepting a life deletes the request only while energy is below maximum; at
                    // maximum the lives-full dialog opens and the request stays.
                    if (PlayerManager.Instance.CurrentPlayer.Energy != EnergyController.MaxEnergy)
                    {
                        slot.Request.DeleteRequest(slot.Request.OnRequestDeleted);
                    }
                    else
                    {
                        GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_LivesFull);
                    }
                }
            }
        }

        /// <summary>
        /// Set all FB users on the Friends board
        /// </summary>
        public void RefreshFacebookFriends()
        {
            List<FacebookUserRequest> friends = FacebookManager.Instance.FacebookRequests;


            // With no request list at all, the empty state is shown and the method returns before
            // touching slots or the home badge count.
            if (friends == null)
            {
                noMessages.gameObject.SetActive(true);
                img_bottomPlate.enabled = false;
                btn_acceptSendAll.gameObject.SetActive(false);

                SetContentSizeAndButtonText();

                return;
            }
            else if (friends.Count > 0)
            {
                noMessages.gameObject.SetActive(false);
                img_bottomPlate.enabled = true;
                btn_acceptSendAll.gameObject.SetActive(true);

                // Keeps only requests whose sender FacebookManager knows as a friend; the others
                // are dropped from display and from the count.
                List<FacebookUserRequest> requests = new List<FacebookUserRequest>();
                
                for (int i = 0; i < friends.Count; i++)
                {
                    if (FacebookManager.Instance.GetFacebookFriend(friends[i].UserId) != null)
                    {
                        requests.Add(friends[i]);
                    }
                }

                friends = requests;
            }

            // Covers both an empty list from the manager and a list emptied by the friend filter.
            if (friends.Count == 0)
            {
                noMessages.gameObject.SetActive(true);
                img_bottomPlate.enabled = false;
                btn_acceptSendAll.gameObject.SetActive(false);
            }

            // The home screen badge shows the filtered count, not the raw request count.
            var homeController = (HomeUiController)HomeGameState.Instance.UiController;
            homeController.SetInboxMessagesCount(friends.Count);

            //Create new slots for all remaining request, the rest are updated
            if (friends.Count > playerSlots.Count)
            {
                for (int i = playerSlots.Count; i < friends.Count; i++)
                {
                    FacebookInboxPlayerSlot newSlotController = Instantiate(prefab, content.transform);

                    newSlotController.transform.localScale = prefab.transform.localScale;

                    newSlotController.ClearPanel();

                    playerSlots.Add(newSlotController);
                }

                for (int i = 0; i < friends.Count; i++)
                {
                    FacebookInboxPlayerSlot slotController = playerSlots[i];
                    slotController.gameObject.SetActive(true);
                    slotController.SetUserStats(friends[i]);
                    slotController.transform.SetAsLastSibling();
                }
            }
            else
            {
                for (int i = 0; i < friends.Count; i++)
                {
                    FacebookInboxPlayerSlot slotController = playerSlots[i];
                    slotController.gameObject.SetActive(true);
                    slotController.SetUserStats(friends[i]);
                    slotController.transform.SetAsLastSibling();
                }


                // Fewer requests than authored slots: the authored slots stay active as empty
                // panels and any instantiated extras are hidden. For example, with 4 authored
                // slots, 6 in the pool and 2 requests, slots 2 and 3 are emptied and slots 4 and 5
                // are hidden.
                if (friends.Count < minNumberOfSlots)
                {
                    for (int i = friends.Count; i < minNumberOfSlots; i++)
                    {
                        playerSlots[i].gameObject.SetActive(true);
                        playerSlots[i].ClearPanel();
                    }

                    for (int i = minNumberOfSlots; i < playerSlots.Count; i++)
                    {
                        playerSlots[i].ClearPanel();
                        playerSlots[i].gameObject.SetActive(false);
                    }
                }
                else
                {
                    // Otherwise every slot past the request count is emptied and hidden.
                    for (int i = friends.Count; i < playerSlots.Count; i++)
                    {
                        playerSlots[i].ClearPanel();
                        playerSlots[i].gameObject.SetActive(false);
                    }
                }
            }

            //Check if all fb requests are shown, must be done before SetContentSizeAndButtonText because button logic is in that method
            if (numberOfRequestsShown == friends.Count)
            {
                allRequestsShown = true;
            }
            else
            {
                allRequestsShown = false;
            }

            SetContentSizeAndButtonText();
        }

        private void SetContentSizeAndButtonText()
        {
            // Counts active slots from the front and notes which request types are visible among
            // the slots that show a user.
            int numberOfShownSlots = 0;
            send = false;
            accept = false;

            for (int i = 0; i < playerSlots.Count; i++)
            {
                FacebookInboxPlayerSlot slotController = playerSlots[i];

                if (slotController.gameObject.activeSelf)
                {
                    numberOfShownSlots++;

                    if (slotController.UserShown())
                    {
                        if (slotController.RequestType == FacebookRequestType.sendLife)
                        {
                            accept = true;
                        }
                        else if (slotController.RequestType == FacebookRequestType.requestLife)
                        {
                            send = true;
                        }
                    }
                }
                else
                {
                    // Active slots always come first in playerSlots after RefreshFacebookFriends,
                    // so the first inactive one ends the scan.
                    break;
                }
            }

            // Only send requests visible gives "send all", only accept requests gives "accept
            // all", and both or neither give the combined label.
            if (send && !accept)
            {
                txt_button.text = LocalizationManager.Get(SEND_ALL);
            }
            else if (!send && accept)
            {
                txt_button.text = LocalizationManager.Get(ACCEPT_ALL);
            }
            else
            {
                txt_button.text = LocalizationManager.Get(ACCEPT_SEND_ALL);
            }

            //Snap content to correct size
            Vector2 size = contentTransform.sizeDelta;
            // For example, 3 active slots of 200 give a height of 600 and a bottom padding of 400.
            int contentHeight = numberOfShownSlots * (contentElementSize);

            size.y = contentHeight;
            contentTransform.sizeDelta = size;
            content.padding.bottom = contentHeight - contentElementSize;

            //BUGFIX: Make sure content is always resetted at top after updating size
            scrollRect.verticalNormalizedPosition = 1f;
        }

        /// <summary>
        /// Only slots currently showing a user reload their image.
        /// </summary>
        private void RefreshImages()
        {
            for (int i = 0; i < playerSlots.Count; i++)
            {
                if (playerSlots[i].UserShown())
                {
                    playerSlots[i].SetImage();
                }
            }
        }

        /// <summary>
        /// Both rects move by the same amount on y only, keeping the mask aligned with the plate.
        /// </summary>
        private void SetOpeningAnimationPosition(float pos)
        {
            //Bottom plate
            Vector3 newPosition = bottomPlate.anchoredPosition;
            newPosition.y = bottomPlateOffset + pos;
            bottomPlate.anchoredPosition = newPosition;

            //Bottom plate mask
            newPosition = bottomPlateMask.anchoredPosition;
            newPosition.y = bottomPlateMaskOffset + pos;
            bottomPlateMask.anchoredPosition = newPosition;
        }

        private void HandleAcceptSendAllAction()
        {
            int currentEnergy = PlayerManager.Instance.CurrentPlayer.Energy;
            
            // A non-empty list means a bulk send is still waiting for OnAllLivesSent, so the click
            // is ignored until that callback clears the lists.
            if (sendAllLivesRequests != null && sendAllLivesRequests.Count > 0)
            {
                return;
            }

            // Created on first use and then reused; OnAllLivesSent clears them instead of
            // replacing them.
            if (sendAllLivesRequests == null)
                sendAllLivesRequests = new List<FacebookUserRequest>(playerSlots.Count);

            if (sendAllLivesUserIds == null)
                sendAllLivesUserIds = new List<string>(playerSlots.Count);

            // At full energy with only accept requests visible, the lives-full dialog opens once
            // and nothing is accepted below.
            if(currentEnergy == EnergyController.MaxEnergy)
            {
                if (accept && !send)
                {
                    if (!livesFullDialogOpened)
                    {
                        GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_LivesFull);
                        livesFullDialogOpened = true;
                    }
                }
            }

            // Send requests are collected for one batched SendLife call. Accept requests are
            // deleted while a local energy count stays below maximum; for example, two below
            // maximum with four accept slots deletes the first two and leaves the rest.
            for (int i = 0; i < playerSlots.Count; i++)
            {
                FacebookInboxPlayerSlot currentSlot = playerSlots[i];

                if (currentSlot.UserShown() == false)
                    continue;

                if (currentSlot.RequestType == FacebookRequestType.requestLife)
                {
                    sendAllLivesUserIds.Add(currentSlot.Request.UserId);
                    sendAllLivesRequests.Add(currentSlot.Request);

                    continue;
                }

                if (currentSlot.RequestType == FacebookRequestType.sendLife)
                {
                    if (currentEnergy != EnergyController.MaxEnergy)
                    {
                        currentEnergy++;
                        currentSlot.Request.DeleteRequest(currentSlot.Request.OnRequestDeleted);

                        continue;
                    }
                }
            }

            // One SendLife call covers all collected users; with none collected, nothing is sent
            // and the lists stay empty.
            if (sendAllLivesUserIds.Count > 0)
                FacebookManager.Instance.SendLife(sendAllLivesUserIds, OnAllLivesSent);
        }

        List<FacebookUserRequest> sendAllLivesRequests;
        List<string> sendAllLivesUserIds;

        /// <summary>
        /// On success each collected request is deleted and removed from FacebookManager's list
        /// before the slots are rebuilt. The lists are cleared even on error or cancel, so the
        /// button works again.
        /// </summary>
        public void OnAllLivesSent(IAppRequestResult result)
        {
            if (string.IsNullOrEmpty(result.Error) && !result.Cancelled)
            {
                for (int i = 0; i < sendAllLivesRequests.Count; i++)
                {
                    sendAllLivesRequests[i].DeleteRequest(sendAllLivesRequests[i].OnRequestDeleted);
                    FacebookManager.Instance.DeleteAppRequestFromList(sendAllLivesRequests[i]);
                }

                RefreshFacebookFriends();
            }

            sendAllLivesRequests.Clear();
            sendAllLivesUserIds.Clear();
        }
    }
}
