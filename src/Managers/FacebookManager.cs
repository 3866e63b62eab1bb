/*
 * Holds the player's Facebook session, the friends who play, and pending life gifts and requests,
 * all in a lazily created singleton that is not a Unity component. Login grants a one-time reward
 * and passes the token to Firebase. GetFriendsPlayingThisGame then fetches friends and app
 * requests through the Graph API, and each answer is handled later in a callback. Requests are
 * fetched one by one, deduplicated per session, filtered to friends and cut to one per sender and
 * type, and rejected ones are deleted on the server. Changes update the home inbox count and any
 * open friend dialog.
 */
using UnityEngine;
using System.Collections.Generic;
using Facebook.Unity;
using System;
using UnityEngine.Events;
using Firebase.Analytics;
using Titan.DialogStates;
using Titan.GameStates;

namespace Titan.Managers
{
    public class FacebookManager
    {
        private static FacebookManager instance = null;
        /// <summary>
        /// Friends who play; null until the first friends response. Entries are reused across
        /// refreshes, so per-user data that has already loaded is kept.
        /// </summary>
        private List<FacebookUser> facebookFriends;
        private FacebookUser currentUser;
        /// <summary>
        /// Pending requests kept after filtering, at most one per sender and type. The list is
        /// created on the first request callback, so it can be null before that.
        /// </summary>
        private List<FacebookUserRequest> facebookRequests;
        /// <summary>
        /// Request ids already handled this session, including rejected ones, so a repeated fetch
        /// never processes the same id twice.
        /// </summary>
        private HashSet<string> knownFacebookRequestIdsInThisSession;
        /// <summary>
        /// Becomes true after the first successful friends response; until then, requests from
        /// unknown senders are kept instead of deleted.
        /// </summary>
        private bool areFriendsLoaded;
        private bool isFirstFriendsPage;

        public List<FacebookUserRequest> FacebookRequests
        {
            get
            {
                return facebookRequests;
            }

            set
            {
                facebookRequests = value;
            }
        }

        public static FacebookManager Instance
        {
            get
            {
                // Created on first access and never replaced afterwards.
                if (instance == null)
                {
                    instance = new FacebookManager();
                }
                return instance;
            }
        }

        public void InitializeCurrentUser()
        {
            if (currentUser == null)
            {
                // Placeholder id and name, created once; later logins reuse the same object and
                // overwrite its id.
                currentUser = new FacebookUser("noid", "N/A");
            }

            // Reads the current access token, so this must run after a successful login;
            // LoginCallback calls it at that point.
            currentUser.FacebookId = AccessToken.CurrentAccessToken.UserId;
            currentUser.GetProfileImage();

            Player player = PlayerManager.Instance.CurrentPlayer;

            // Copied from the local player at call time; this class does not refresh these values
            // later.
            currentUser.MaxLevel = player.MaxLevelCompleted;
            currentUser.Stars = player.CountStars();
        }

        public FacebookUser CurrentUser
        {
            get
            {
                return currentUser;
            }
        }

        /// <summary>
        /// Facebook friends who also play this game
        /// </summary>
        public List<FacebookUser> FacebookFriends
        {
            get
            {
                return facebookFriends;
            }
        }

        public void OpenInviteFriendsWindow()
        {
            Uri link = new Uri("https://fb.me/YOUR_APP_LINK_ID");

            Uri image = new Uri("http://static1.cdn.example/bricklab/bricklab_notification.jpg");

            // Opens the app invite dialog with a fixed app link and preview image; with a null
            // callback, the result is not observed.
            FB.Mobile.AppInvite(
            link,
            image,
            null
        );
        }

        public void DeleteAppRequestFromList(FacebookUserRequest request)
        {
            // Removes the entry, then recounts only requests whose sender is in the friends list;
            // for example, 3 remaining requests with one from a non-friend give a badge of 2.
            facebookRequests.Remove(request);
            int cnt = 0;
            
            for(int i = 0; i < facebookRequests.Count; i++)
            {
                if(GetFacebookFriend(facebookRequests[i].UserId) != null)
                {
                    cnt++;
                }
            }
            
            ((HomeUiController)HomeGameState.Instance.UiController).SetInboxMessagesCount(cnt);
        }

        public void DeleteRequest(string requestId, FacebookDelegate<IGraphResult> onRequestDeleteCallback)
        {
            if (onRequestDeleteCallback == null)
            {
                // With no callback the delete is fire-and-forget; the Graph call is otherwise the
                // same in both branches.
                FB.API("/" + requestId, Facebook.Unity.HttpMethod.DELETE, null);
            }
            else
            {
                FB.API("/" + requestId, Facebook.Unity.HttpMethod.DELETE, onRequestDeleteCallback);
            }
        }

        ///<summary>  
        /// Retrieves all app requests
        ///</summary>  
        public void GetAllAppRequests()
        {
            // Graph calls are skipped in the editor, so no requests are loaded there.
            if (BuildInfo.IsEditor())
            {
                return;
            }

            // The list response holds only ids; GetAllAppRequestsCallback then fetches each one on
            // its own.
            FB.API("/me/apprequests", Facebook.Unity.HttpMethod.GET, GetAllAppRequestsCallback);
        }

        public FacebookUser GetFacebookFriend(string facebookId)
        {
            // Null before the first friends response, so every lookup returns null until then.
            if (facebookFriends == null)
            {
                return null;
            }

            for (int i = 0; i < facebookFriends.Count; i++)
            {
                // Linear search by id; the first match wins.
                if (facebookFriends[i].FacebookId == facebookId)
                {
                    return facebookFriends[i];
                }
            }

            return null;

        }

        private bool FacebookRequestsContainRequestId(string requestId)
        {
            for (int i = 0; i < facebookRequests.Count; i++)
            {
                if (facebookRequests[i].RequestId == requestId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Used to keep at most one pending request per sender and type.
        /// </summary>
        private bool FacebookRequestsContainUserIdAndType(string userId, FacebookRequestType requestType)
        {
            for (int i = 0; i < facebookRequests.Count; i++)
            {
                if (facebookRequests[i].UserId == userId && facebookRequests[i].RequestType == requestType)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the same count as DeleteAppRequestFromList: the badge counts only requests from
        /// known friends, and an open inbox dialog is rebuilt to show the new entry.
        /// </summary>
        private void OnFacebookRequestAdded()
        {
            GameManager gameManager = GameManager.Instance;

            if (gameManager != null)
            {
                int cnt = 0;

                for (int i = 0; i < facebookRequests.Count; i++)
                {
                    if (GetFacebookFriend(facebookRequests[i].UserId) != null)
                    {
                        cnt++;
                    }
                }

                ((HomeUiController)HomeGameState.Instance.UiController).SetInboxMessagesCount(cnt);

                DialogState dialogState = gameManager.CurrentDialogState;

                if(dialogState != null)
                {
                    if(dialogState.thisDialogStateEnum == DialogStateEnum.DialogState_Inbox)
                    {
                        ((DialogState_Inbox)dialogState).RefreshFacebookFriends();
                    }
                }
            }

        }

        /// <summary>
        /// Handles one fetched request. Its data field carries the request type as the decimal text
        /// of the enum's byte value, written that way by SendLife and AskForLife. After the session
        /// check, the request is deleted on the server in three cases: friends are loaded and the
        /// sender is not one of them, another pending request from that sender has the same type,
        /// or the type is unknown. Otherwise the request is added to the list and the UI is
        /// updated.
        /// </summary>
        public void ProcessAppRequestCallback(IGraphResult result)
        {
            if (facebookRequests == null)
            {
                // Created lazily here, since this is the only method that adds to the list.
                facebookRequests = new List<FacebookUserRequest>(16);
            }

            if (result != null && result.RawResult != null)
            {
                if (result.ResultDictionary.ContainsKey("id") && result.ResultDictionary.ContainsKey("data"))
                {
                    string userData = result.ResultDictionary["data"] as string;
                    Dictionary<string, object> fromItem = result.ResultDictionary.ContainsKey("from") ? result.ResultDictionary["from"] as Dictionary<string, object> : null;
                    string requestId = result.ResultDictionary["id"] as string;

                    if (requestId != null && fromItem != null && fromItem.ContainsKey("id"))
                    {
                        string facebookId = (string)fromItem["id"];

                        if (knownFacebookRequestIdsInThisSession == null)
                        {
                            knownFacebookRequestIdsInThisSession = new HashSet<string>();
                        }

                        // The id is recorded before any filtering, so a request is never
                        // reconsidered later in the session, whether it was kept or rejected.
                        if (knownFacebookRequestIdsInThisSession.Contains(requestId))
                        {
                            return;
                        }

                        knownFacebookRequestIdsInThisSession.Add(requestId);

                        if (userData != null)
                        {
                            // Before the friends list arrives every sender is accepted;
                            // afterwards, requests from unknown senders are deleted.
                            if (areFriendsLoaded && GetFacebookFriend(facebookId) == null)
                            {
                                DeleteRequest(requestId, null);
                            }
                            else
                            {
                                if (userData == ((byte)FacebookRequestType.requestLife).ToString())
                                {
                                    if (!FacebookRequestsContainRequestId(requestId))
                                    {
                                        // Example: a friend who asked twice keeps only the first
                                        // request seen; the second is deleted on the server and
                                        // never shows in the inbox.
                                        if (FacebookRequestsContainUserIdAndType(facebookId, FacebookRequestType.requestLife))
                                        {
                                            DeleteRequest(requestId, null);
                                        }
                                        else
                                        {
                                            facebookRequests.Add(new FacebookUserRequest(facebookId, requestId, FacebookRequestType.requestLife));
                                            OnFacebookRequestAdded();
                                        }
                                    }
                                }
                                else if (userData == ((byte)FacebookRequestType.sendLife).ToString())
                                {
                                    if (!FacebookRequestsContainRequestId(requestId))
                                    {
                                        // Same rule for gifts: a second pending gift from one
                                        // friend is deleted, so at most one life per friend waits
                                        // in the list.
                                        if (FacebookRequestsContainUserIdAndType(facebookId, FacebookRequestType.sendLife))
                                        {
                                            DeleteRequest(requestId, null);
                                        }
                                        else
                                        {
                                            facebookRequests.Add(new FacebookUserRequest(facebookId, requestId, FacebookRequestType.sendLife));
                                            OnFacebookRequestAdded();
                                        }
                                    }
                                }
                                else
                                {
                                    // Any other type value is deleted on the server.
                                    DeleteRequest(requestId, null);
                                }
                            }
                        }
                    }
                }
            }
            else if (result.Error != null)
            {
            }
        }

        private void ProcessAppRequest(string requestId)
        {
            // One Graph GET per request id; ProcessAppRequestCallback handles each answer.
            FB.API("/" + requestId, Facebook.Unity.HttpMethod.GET, ProcessAppRequestCallback);
        }

        public void GetAllAppRequestsCallback(IGraphResult result)
        {
            if (result != null && result.RawResult != null)
            {
                if (result.ResultDictionary.ContainsKey("data"))
                {
                    List<object> resultList = result.ResultDictionary["data"] as List<object>;

                    if (resultList != null)
                    {
                        for (int i = 0; i < resultList.Count; i++)
                        {
                            // Each list item is read as a dictionary and only its id is used here.
                            string id = (string)((Dictionary<string, object>)resultList[i])["id"];
                            ProcessAppRequest(id);
                        }
                    }
                }
            }
            else if (result.Error != null)
            {
            }
        }

        public void SendLifeCallback(IAppRequestResult result)
        {
        }

        public void AskForLifeCallback(IAppRequestResult result)
        {
        }

        public void SendLife(List<string> facebookIds, FacebookDelegate<IAppRequestResult> OnSendLifeCallback)
        {
            // The data field carries the type as the byte's decimal text, which
            // ProcessAppRequestCallback compares against on the receiving side; a null callback
            // falls back to the empty SendLifeCallback.
            FB.AppRequest(
            message: "Here's a free life!",
            to: facebookIds,
            title: "Brick Lab - Free life",
            data: ((byte)FacebookRequestType.sendLife).ToString(),
            callback: OnSendLifeCallback != null ? OnSendLifeCallback : SendLifeCallback
        );
        }

        public void AskForLife(List<string> facebookIds)
        {
            // Always uses the empty AskForLifeCallback, so the send result is not checked.
            FB.AppRequest(
            message: "Please send me a life!",
            to: facebookIds,
            title: "Brick Lab - Free life",
            data: ((byte)FacebookRequestType.requestLife).ToString(),
            callback: AskForLifeCallback
        );
        }

        public void Login()
        {            
            // Returns silently while Firebase is unavailable; a successful login would otherwise
            // pass its token to Firebase authentication.
            if (!GameManager.Instance.isFirebaseAvailable)
                return;

            if (FB.IsInitialized && !FB.IsLoggedIn)
            {
                // The /me/friends call in GetFriendsPlayingThisGame relies on the user_friends
                // permission.
                List<string> permissions = new List<string>() { "public_profile", "user_friends" };
                FB.LogInWithReadPermissions(permissions, LoginCallback);
            }
            else
            {
                DebugManager.Instance.DisplayMessage("FB not initialized or already logged in.");
            }
        }

        public void Logout()
        {
            if (FB.IsInitialized && FB.IsLoggedIn)
            {
                FB.LogOut();

                // If the settings dialog is open, its connect text is refreshed after logout.
                if (GameManager.Instance != null &&
                    GameManager.Instance.CurrentDialogState != null &&
                    GameManager.Instance.CurrentDialogState.thisDialogStateEnum == DialogStateEnum.DialogState_Settings)
                {
                    ((DialogState_Settings)(GameManager.Instance.CurrentDialogState)).SetFacebookConnectText();
                }
            }
        }

        public bool IsUserLoggedInWithFacebook()
        {
            return FB.IsInitialized && FB.IsLoggedIn;
        }
        
        protected void LoginCallback(ILoginResult result)
        {
            if (result == null)
                return;

            // An error ends the flow silently and no message is shown.
            if (!string.IsNullOrEmpty(result.Error))
            {
                return;
            }
            else if (result.Cancelled)
            {
                //we didn't show any dialog here as it is not necessary, if we got to this point it means that the login button belongs to someone (player) and there isn't another visual feedback
            }
            else if (!string.IsNullOrEmpty(result.RawResult))
            {
                AnalyticsManager.Instance.Log_signin_facebook();
                this.InitializeCurrentUser();

                Player player = PlayerManager.Instance.CurrentPlayer;

                // Checked before the flag is set below, so the 10 secondary currency are granted
                // only on this player's first connection.
                if (!player.HasConnectedToFacebook)
                {
                    player.AddSecondaryCurrency(10);
                    GameManager.Instance.CurrentGameState.UiController.CurrencyContainerController.RefreshValues();
                }

                GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_FacebookConnectSuccessful);
                player.HasConnectedToFacebook = true;
                // Passes the token string on to Firebase authentication after the success dialog
                // has been opened.
                FirebaseRealtimeDatabaseManager.Instance.AuthenticateWithFacebook(result.AccessToken.TokenString);
            }
            else
            {
                DebugManager.Instance.DisplayMessage("FB empty response");
            }
        }

        public void GetFriendsPlayingThisGame()
        {
            if (BuildInfo.IsEditor())
            {
                return;
            }

            // Friends and app requests are requested together and both answers arrive later; the
            // areFriendsLoaded check in ProcessAppRequestCallback covers requests that arrive
            // first.
            isFirstFriendsPage = true;
            FB.API("/me/friends?fields=first_name,id", Facebook.Unity.HttpMethod.GET, GetFriendsCallback);
            GetAllAppRequests();
        }

        void GetFriendsCallback(IGraphResult result)
        {
            if (result != null && result.RawResult != null)
            {
                if (result.ResultDictionary.ContainsKey("data"))
                {
                    List<object> resultList = result.ResultDictionary["data"] as List<object>;

                    if (resultList != null)
                    {
                        if (facebookFriends == null)
                        {
                            facebookFriends = new List<FacebookUser>();
                        }

                        //to make sure this is not cached when we change friends (these flags will stay passive except if execution breaks in the middle of this function)
                        for(int i = 0; isFirstFriendsPage && i < facebookFriends.Count; i++)
                        {
                            facebookFriends[i].WasRefreshed = false;
                        }
                        isFirstFriendsPage = false;


                        // Every friend in the response is found or created and then marked, so
                        // existing FacebookUser objects survive and only new ids are added.
                        for (int i = 0; i < resultList.Count; i++)
                        {
                            string firstName = (string) ((Dictionary<string, object>) resultList[i])["first_name"];
                            string facebookId = (string) ((Dictionary<string, object>) resultList[i])["id"];

                            FacebookUser user = GetFacebookFriend(facebookId);

                            if(user == null)
                            {
                                user = new FacebookUser(facebookId, firstName);
                                facebookFriends.Add(user);
                            }

                            // Each refresh requests max level, stars and profile image again for
                            // every listed friend, new or existing.
                            user.TryToGetUserMaxLevel();
                            user.TryToGetUserStars();
                            user.GetProfileImage();
                            user.WasRefreshed = true;
                        }

                        Dictionary<string, object> paging = result.ResultDictionary.ContainsKey("paging") ? result.ResultDictionary["paging"] as Dictionary<string, object> : null;
                        Dictionary<string, object> cursors = paging != null && paging.ContainsKey("next") && paging.ContainsKey("cursors") ? paging["cursors"] as Dictionary<string, object> : null;

                        if (cursors != null && cursors.ContainsKey("after") && cursors["after"] is string)
                        {
                            FB.API("/me/friends?fields=first_name,id&after=" + Uri.EscapeDataString((string)cursors["after"]), Facebook.Unity.HttpMethod.GET, GetFriendsCallback);
                            return;
                        }

                        bool removedFriends = false;

                        // Example: an old list A, B, C and a response A, C, D leave A, C, D, with
                        // B removed and removedFriends true; an empty response removes every
                        // friend.
                        for(int i = 0; i < facebookFriends.Count; i++)
                        {
                            if(!facebookFriends[i].WasRefreshed)
                            {
                                removedFriends = true;
                                facebookFriends.RemoveAt(i);
                                // Steps back after RemoveAt, so the element that shifted into slot
                                // i is not skipped.
                                i--;
                            }
                        }

                        // From here on, requests from senders not in this list are deleted as they
                        // are processed.
                        areFriendsLoaded = true;

                        OnFacebookFriendsRefreshed(removedFriends);
                    }
                }
            }
            else if (result.Error != null)
            {
            }
        }

        /// <summary>
        /// Only the friend-related dialogs listed here are refreshed; removedFriends tells the
        /// match dialogs that entries may have disappeared.
        /// </summary>
        private void OnFacebookFriendsRefreshed(bool removedFriends)
        {
            GameManager gameManager = GameManager.Instance;

            if (gameManager != null && gameManager.CurrentDialogState != null)
            {
                DialogState dialogState = gameManager.CurrentDialogState;

                if (dialogState.thisDialogStateEnum == DialogStateEnum.DialogState_PreMatch)
                {
                    ((DialogState_PreMatch)dialogState).RefreshFacebookFriends(removedFriends);
                }
                else if (dialogState.thisDialogStateEnum == DialogStateEnum.DialogState_LevelTree_Postmatch)
                {
                    ((DialogState_LevelTree_Postmatch)dialogState).RefreshFacebookFriends(removedFriends);
                }
                else if (dialogState.thisDialogStateEnum == DialogStateEnum.DialogState_Breakout_PreMatch)
                {
                    ((DialogState_Breakout_PreMatch)dialogState).RefreshFacebookFriends(removedFriends);
                }
                else if (dialogState.thisDialogStateEnum == DialogStateEnum.DialogState_Breakout_Postmatch)
                {
                    ((DialogState_Breakout_Postmatch)dialogState).RefreshFacebookFriends(removedFriends);
                }
                else if (dialogState.thisDialogStateEnum == DialogStateEnum.DialogState_FacebookAskForLife)
                {
                    ((DialogState_FacebookAskForLife)dialogState).RefreshUserSlots();
                }
                else if (dialogState.thisDialogStateEnum == DialogStateEnum.DialogState_FacebookSendLife)
                {
                    ((DialogState_FacebookSendLife)dialogState).RefreshUserSlots();
                }
            }
            
        }
    }

    /// <summary>
    /// One pending request from a friend. It is accepted by deleting it on the server, and the
    /// local effect happens only in OnRequestDeleted once that delete succeeds.
    /// </summary>
    public class FacebookUserRequest
    {
        private FacebookRequestType requestType;
        private string userId = String.Empty;
        private string requestId = String.Empty;

        public FacebookUserRequest(string userId, string requestId, FacebookRequestType requestType)
        {
            this.userId = userId;
            this.requestId = requestId;
            this.requestType = requestType;
        }

        public void DeleteRequest(FacebookDelegate<IGraphResult> onDeleteRequestCallback)
        {
            FacebookManager.Instance.DeleteRequest(requestId, onDeleteRequestCallback);
        }

        /// <summary>
        /// Runs when the server delete answers. On success a gift adds exactly one energy, either
        /// type leaves the list and updates the badge, and an open inbox is rebuilt. On an error or
        /// a cancel nothing changes, so the request stays pending.
        /// </summary>
        public void OnRequestDeleted(IGraphResult result)
        {
            if (String.IsNullOrEmpty(result.Error) && !result.Cancelled)
            {
                if (requestType == FacebookRequestType.sendLife)
                {
                    GameManager.Instance.CurrentGameState.UiController.CurrencyContainerController.EnergyController.AddEnergy(1);
                    FacebookManager.Instance.DeleteAppRequestFromList(this);
                }
                else if (requestType == FacebookRequestType.requestLife)
                {
                    FacebookManager.Instance.DeleteAppRequestFromList(this);
                }

                GameManager gameManager = GameManager.Instance;

                if (gameManager != null && gameManager.CurrentDialogState != null)
                {
                    DialogState dialogState = gameManager.CurrentDialogState;

                    if (dialogState.thisDialogStateEnum == DialogStateEnum.DialogState_Inbox)
                    {
                        ((DialogState_Inbox)dialogState).RefreshFacebookFriends();
                    }
                }
            }
        }

        /// <summary>
        /// Callback for sending a life in reply to this request: after a successful send the
        /// request itself is deleted, which then removes it from the list.
        /// </summary>
        public void OnLifeSent(IAppRequestResult result)
        {
            if (String.IsNullOrEmpty(result.Error) && !result.Cancelled)
            {
                DeleteRequest(OnRequestDeleted);
            }
        }
    
        public string UserId { get => userId; set => userId = value; }
        public string RequestId { get => requestId; set => requestId = value; }
        public FacebookRequestType RequestType { get => requestType; set => requestType = value; }
    }
}
