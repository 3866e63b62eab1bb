/*
 * Wraps the Google Play Games platform in a singleton that is created on first use and handles
 * sign-in, achievements and cloud saves. Creating the instance configures the platform with saved
 * games enabled, so that setup has run before any call made through Instance. A cloud save or load
 * runs as a chain of asynchronous plugin callbacks: open the named file, commit or read the bytes,
 * then report to the caller's stored callback. The payload, play time and callbacks wait in fields
 * between those steps. isCloudOperationInProgress marks a chain as running until its last callback
 * or a failed open.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using System;
using UnityEngine;

namespace Titan.Managers
{
    public class GooglePlayManager
    {
        #region singleton

        /// <summary>
        /// Built on first read. The constructor calls Initialize, so the platform is configured
        /// before any other member here can reach it.
        /// </summary>
        public static GooglePlayManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GooglePlayManager();
                }

                return instance;
            }
        }

        private static GooglePlayManager instance = null;

        #endregion singleton

        #region internal events/vars

        /// <summary>
        /// One-shot callbacks kept from the start of an asynchronous request until its completion
        /// handler runs. Each new request replaces the stored callback.
        /// </summary>
        private Action<bool> signInResultCallback;
        private Action<bool> writeSaveGameResultCallback;
        private Action<byte[]> loadSaveGameResultCallback;

        /// <summary>
        /// Payload and play time for the pending save. They are held until the file open completes
        /// and WriteSavedGame can commit them.
        /// </summary>
        private byte[] saveGameBinaryData;
        private TimeSpan totalTimePlayed;

        /// <summary>
        /// Set by every authentication result, so it reflects only the most recent attempt.
        /// </summary>
        private bool signInFailed;
        /// <summary>
        /// True from the start of a save or load until its final callback. A failed open also
        /// clears it and reports the failure to the stored result callback. LoadGame refuses to start
        /// while it is set.
        /// </summary>
        private bool isCloudOperationInProgress;

        #endregion internal events/vars

        #region properties

        public bool SignInFailed
        {
            get
            {
                return signInFailed;
            }
        }

        public bool IsCloudOperationInProgress
        {
            get
            {
                return isCloudOperationInProgress;
            }
        }

        #endregion properties

        #region public functions

        #endregion public functions

        #region private functions

        public GooglePlayManager()
        {
            Initialize();
        }

        #region callbacks

        /// <summary>
        /// Reports the result once to the waiting caller. On success it also records the
        /// connection, logs it, and refreshes the settings dialog text if that dialog is open. It
        /// then asks GameManager to try loading the cloud save and offer a restore.
        /// </summary>
        private void OnAuthenticate(bool success)
        {
            if (signInResultCallback != null)
            {
                signInResultCallback(success);
                // Cleared so that a later authentication result is not delivered to a caller that
                // already got its answer.
                signInResultCallback = null;
            }

            if (success)
            {
                GlobalSettings.Instance.HasConnectedToGooglePlay = true;
                AnalyticsManager.Instance.Log_signin_google();

                if (GameManager.Instance != null)
                {
                    if (GameManager.Instance.CurrentDialogState != null)
                    {
                        // Only the settings dialog shows the connection state, and this enum check
                        // is what makes the cast below valid.
                        if (GameManager.Instance.CurrentDialogState.thisDialogStateEnum == DialogStateEnum.DialogState_Settings)
                        {
                            ((DialogStates.DialogState_Settings)GameManager.Instance.CurrentDialogState).SetGoogleConnectedText();
                        }
                    }
                }

                if (GameManager.Instance != null)
                {
                    GameManager.Instance.TryToLoadCloudGameAndShowRestoreDialog(true);
                }
            }

            // Written on every result, so a success clears an earlier failure and a failure
            // replaces an earlier success.
            signInFailed = !success;
        }

        private void AchievementReportCallback(bool success)
        {
        }

        private void ScoreReportCallback(bool success)
        {
        }

        #endregion callbacks

        #region sign in/out

        /// <summary>
        /// Initializes the client.
        /// </summary>
        public void Initialize()
        {
            // Saved games must be enabled here for PlayGamesPlatform.Instance.SavedGame to work in
            // the save and load methods below.
            PlayGamesClientConfiguration config =
                new PlayGamesClientConfiguration.Builder()
                .EnableSavedGames()
                .Build();

            PlayGamesPlatform.InitializeInstance(config);
        }

        /// <summary>
        /// Tries to sign in.
        /// </summary>
        public void SignIn(bool silent)
        {
            // Signs in without a result callback. Any callback stored by an earlier pending call
            // is replaced with null and never hears the result.
            SignIn(null, silent);
        }

        /// <summary>
        /// Tries to sign in.
        /// </summary>
        public void SignIn(Action<bool> resultCallback, bool silent)
        {
            // Save the signInResultCallback
            signInResultCallback = resultCallback;
            // Authenticate (sign in)
            PlayGamesPlatform.Instance.Authenticate((success) => OnAuthenticate(success), silent);
        }

        /// <summary>
        /// Signs out.
        /// </summary>
        public void SignOut()
        {
            PlayGamesPlatform.Instance.SignOut();
        }

        #endregion sign in/out

        #region achievements

        /// <summary>
        /// Shows the leaderboard UI.
        /// </summary>
        public void ShowLeaderboardUI()
        {
        }

        /// <summary>
        /// Shows the achievements UI.
        /// </summary>
        public void ShowAchievementsUI()
        {
            PlayGamesPlatform.Instance.ShowAchievementsUI();
        }

        /// <summary>
        /// Unlocks the arbitrary achievement.
        /// </summary>
        /// <param name="id">Identifier.</param>
        public void UnlockAchievement(string id)
        {
            // Reporting 100 percent progress unlocks a standard achievement. The success flag goes
            // to AchievementReportCallback, which takes no action.
            PlayGamesPlatform.Instance.ReportProgress(id, 100f, (bool success) => AchievementReportCallback(success));
        }

        /// <summary>
        /// Increments the achievement.
        /// </summary>
        /// <param name="id">Identifier.</param>
        /// <param name="steps">Steps.</param>
        public void IncrementAchievement(string id, int steps)
        {
            // Adds steps to the player's current progress on an incremental achievement. The
            // result also goes to AchievementReportCallback.
            PlayGamesPlatform.Instance.IncrementAchievement(id, steps, (bool success) => AchievementReportCallback(success));
        }

        #endregion achivements

        #region leaderboards

        /// <summary>
        /// Reports the score.
        /// </summary>
        /// <param name="score">Score.</param>
        public void ReportScore(long score)
        {
            if (IsUserAuthenticated())
            {
            }
        }

        #endregion leaderboards

        #region saved games

        /// <summary>
        /// Saves a game to the cloud.
        /// </summary>
        public void SaveGame(string filename, byte[] binaryData, TimeSpan totalTimePlayed, Action<bool> resultCallback)
        {
            //flag we are in process of cloud save
            isCloudOperationInProgress = true;

            //store the save game data
            this.saveGameBinaryData = binaryData;
            // Stored with the payload for OnSavedGameOpenedForWriting. SaveGame makes no
            // in-progress check, so a save started during another operation replaces the pending
            // payload, play time and callback.
            this.totalTimePlayed = totalTimePlayed;
            //store the result callback
            this.writeSaveGameResultCallback = resultCallback;

            //open the saved game
            OpenSavedGameFile(filename, true);
        }

        /// <summary>
        /// Loads the game from the cloud.
        /// </summary>
        public void LoadGame(string filename, Action<byte[]> resultCallback)
        {
            //don't do anything if we are already saving or doing something else
            if (isCloudOperationInProgress)
            {
                // Returns without calling resultCallback, so the caller gets no answer while
                // another save or load is running.
                return;
            }

            //store the result callback
            loadSaveGameResultCallback = resultCallback;
            //flag we are in process of cloud load
            isCloudOperationInProgress = true;

            //open the saved game
            OpenSavedGameFile(filename, false);
        }

        /// <summary>
        /// Opens the saved game file from the cloud.
        /// </summary>
        private void OpenSavedGameFile(string filename, bool writing)
        {
            //get the saved game client
            ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;

            //see if we are in write mode or read mode
            if (writing)
            {
                //open to read and write
                savedGameClient.OpenWithAutomaticConflictResolution(
                      filename,                             //the file in the cloud to open and write to
                      DataSource.ReadCacheOrNetwork,        //have it go through the cache first before using the network
                      ConflictResolutionStrategy.UseUnmerged,   //use the unmerged version on conflict
                      OnSavedGameOpenedForWriting);         //the callback to execute once opened

            }
            else
            {
                // Open the file to read
                savedGameClient.OpenWithAutomaticConflictResolution(
                      filename,                             //the file in the cloud to open and read
                      DataSource.ReadCacheOrNetwork,        //have it go through the cache first before using the network
                      ConflictResolutionStrategy.UseUnmerged,   //use the unmerged version on conflict
                      OnSavedGameOpenedForReading);         //the callback to execute once opened

            }
        }

        /// <summary>
        /// Called once the savedgame has been opened.
        /// </summary>
        private void OnSavedGameOpenedForWriting(SavedGameRequestStatus status, ISavedGameMetadata savedGameMetadata)
        {
            //see if the open saved game was a success
            if (status == SavedGameRequestStatus.Success)
            {
                //write the saved game to the cloud using the specified binary data
                WriteSavedGame(savedGameMetadata, saveGameBinaryData, totalTimePlayed);
            }
            //there was a problem opening the saved game
            else
            {
                //clear the flag
                isCloudOperationInProgress = false;
                if (writeSaveGameResultCallback != null)
                {
                    writeSaveGameResultCallback(false);
                }
            }
        }

        /// <summary>
        /// Called once the savedgame has been opened.
        /// </summary>
        private void OnSavedGameOpenedForReading(SavedGameRequestStatus status, ISavedGameMetadata savedGameMetadata)
        {
            //see if the open saved game was a success
            if (status == SavedGameRequestStatus.Success)
            {
                //load the game from the cloud using the specified metadata
                LoadSavedGame(savedGameMetadata);
            }
            //there was a problem opening the saved game
            else
            {
                //clear the flag
                isCloudOperationInProgress = false;
                if (loadSaveGameResultCallback != null)
                {
                    loadSaveGameResultCallback(null);
                }
            }
        }

        /// <summary>
        /// Writes a saved game to the cloud.
        /// </summary>
        private void WriteSavedGame(ISavedGameMetadata savedGameMetadata, byte[] binaryData, TimeSpan totalPlaytime)
        {
            //get the saved game client
            ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;

            //create the update for the updated metadata
            SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate.Builder();
            // The description carries the local save time, as "Game saved on: " followed by
            // DateTime.Now in the device's culture format. The played time is the value that was
            // passed to SaveGame.
            builder = builder
                .WithUpdatedPlayedTime(totalPlaytime)
                .WithUpdatedDescription("Game saved on: " + DateTime.Now);

            //convert the builder to an updated meta data
            SavedGameMetadataUpdate updatedMetadata = builder.Build();

            // And commit the update.
            savedGameClient.CommitUpdate(
                  savedGameMetadata,    //the metadata to update
                  updatedMetadata,      //the updated metadata
                  binaryData,           //the binary data to save
                  OnSavedGameWritten);  //the callback to comput once it is saved.

        }

        /// <summary>
        /// Called once a saved game is written.
        /// </summary>
        private void OnSavedGameWritten(SavedGameRequestStatus status, ISavedGameMetadata savedGameMetadata)
        {
            //clear the cloud operation flag
            isCloudOperationInProgress = false;

            //invoke the write save game callback with the result
            if (writeSaveGameResultCallback != null)
            {
                // Receives true only for a Success status. The flag is already cleared at this
                // point, so the callback may start another cloud operation.
                writeSaveGameResultCallback(status == SavedGameRequestStatus.Success);
            }
        }

        /// <summary>
        /// Loads a saved game from the cloud.
        /// </summary>
        private void LoadSavedGame(ISavedGameMetadata savedGameMetadata)
        {        //get the saved game client
            // Runs only after a successful open. ReadBinaryData completes in OnSavedGameLoaded,
            // which ends the load chain.
            ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;

            //now read the binary data from the game
            savedGameClient.ReadBinaryData(savedGameMetadata, OnSavedGameLoaded);
        }

        /// <summary>
        /// Called once a saved game has been loaded.
        /// </summary>
        private void OnSavedGameLoaded(SavedGameRequestStatus status, byte[] data)
        {
            //clear the flag
            isCloudOperationInProgress = false;

            // The flag is cleared first, so the load chain ends here even when there is no
            // callback. Both branches below pass data unchanged, so on failure the callback gets
            // whatever the plugin returned, including null or an empty array.
            if (loadSaveGameResultCallback == null)
            {
                return;
            }

            //see if we successfully loaded the saved game
            if (status == SavedGameRequestStatus.Success && data != null && data.Length > 0)
            {
                //send the resulting callback the binary data result
                loadSaveGameResultCallback(data);
            }
            else
            {

                //if the result is null, send the null result
                loadSaveGameResultCallback(data);
            }
        }

        /// <summary>
        /// Shows a saved game select UI within Google Play Games to the user.
        /// This can be used to load the game.
        /// </summary>
        public void ShowSavedGameSelectUI()
        {
            //some options
            uint maxNumToDisplay = 15;
            // Lets the player create new saves and delete existing ones from the platform dialog,
            // which lists at most 15 saves. OnSavedGameSelected takes no action on the choice.
            bool showCreateSaveUI = true;
            bool showDeleteSaveUI = true;

            //get the saved game client
            ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;

            //show the UI
            savedGameClient.ShowSelectSavedGameUI("Select saved game", maxNumToDisplay, showCreateSaveUI, showDeleteSaveUI, OnSavedGameSelected);

        }

        /// <summary>
        /// Called when the saved game selection UI has been closed.
        /// </summary>
        private void OnSavedGameSelected(SelectUIStatus status, ISavedGameMetadata game)
        {
        }

        #endregion saved games

        #region auth

        /// <summary>
        /// Determines whether user authenticated.
        /// </summary>
        public bool IsUserAuthenticated()
        {
            // Outside Android the platform is never queried and the answer is always false.
            if (BuildInfo.IsAndroid() == true)
            {
                return PlayGamesPlatform.Instance.IsAuthenticated();
            }
            else
            {
                return false;
            }
        }

        #endregion auth

        #endregion private functions
    }
}
