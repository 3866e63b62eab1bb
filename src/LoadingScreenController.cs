/*
 * Runs the loading screen: it spins a cogwheel, preloads the Home and Match game-state prefabs,
 * and waits for two outside callbacks. These callbacks, for remote config fetched and game manager
 * initialized, may arrive in either order. Once all four conditions hold in one Update, it starts
 * level 1 for a first session or switches to Home. It then marks loading as finished and
 * deactivates itself, which ends its Update calls.
 */
using Titan.Levels;
using Titan.Managers;
using UnityEngine;

namespace Titan
{
    public class LoadingScreenController : MonoBehaviour
    {
        private bool remoteConfigFetched;
        private bool gameManagerInitialized;
        private bool isFirstSession;

        private bool isHomePreloaded;
        private bool isMatchPreloaded;

        private bool oneFrameDelay;

        [SerializeField]
        private Transform loadingCogwheel = null;

        public void OnRemoteConfigFetched()
        {
            remoteConfigFetched = true;
        }

        public void OnGameManagerInitialized(bool isFirstSession)
        {
            gameManagerInitialized = true;
            this.isFirstSession = isFirstSession;
        }

        private bool startedPreloading;

        private void Update()
        {
            // The first Update only sets oneFrameDelay, so preloading starts on the second, after
            // one frame has been shown. After that, startedPreloading keeps this branch from
            // running again.
            if (!startedPreloading && oneFrameDelay)
            {
                oneFrameDelay = false;
                startedPreloading = true;
                PreloadHomeGameState();
            }
            else
            {
                oneFrameDelay = true;
            }

            // At -120 degrees per second about z, the cogwheel turns once every 3 seconds.
            loadingCogwheel.localRotation *= Quaternion.Euler(0, 0, -120 * Time.deltaTime);

            if (isMatchPreloaded && isHomePreloaded)
            {
                if (remoteConfigFetched && gameManagerInitialized)
                {
                    if (isFirstSession)
                    {
                        DebugManager.Instance.EnableDebugButton(false);

                        // A first session skips Home and goes straight into level 1, marking it
                        // visited, logging it and saving before the load.
                        LevelData levelData = PlayerManager.Instance.CurrentPlayer.GetLevelData(1);
                        levelData.analytics_levelVisited = true;
                        AnalyticsManager.Instance.Log_level_started_unique(1);
                        GameManager.Instance.SaveGame();

                        LevelManager.Instance.LoadLevel(1);
                    }
                    else
                    {
                        GameManager.Instance.SwitchGameState(GameStateEnum.Home);
                    }

                    GameManager.Instance.isLoadingFinished = true;
                    gameObject.SetActive(false);
                }
            }
        }

        private void PreloadHomeGameState()
        {
            // The enum value's name forms the resource path under GameStateObjects, and the copy
            // stays inactive until GameManager switches to that state.
            GameObject gameStateObject = Resources.Load<GameObject>("GameStateObjects/" + GameStateEnum.Home);
            gameStateObject = Instantiate(gameStateObject);
            gameStateObject.SetActive(false);
            GameManager.Instance.SetPreloadedGameStateObject(gameStateObject, GameStateEnum.Home);

            isHomePreloaded = true;

            // Both prefabs load within the same call, so the two flags become true together.
            PreloadMatchGameState();
        }

        private void PreloadMatchGameState()
        {
            GameObject gameStateObject = Resources.Load<GameObject>("GameStateObjects/" + GameStateEnum.Match);
            gameStateObject = Instantiate(gameStateObject);
            gameStateObject.SetActive(false);
            GameManager.Instance.SetPreloadedGameStateObject(gameStateObject, GameStateEnum.Match);

            isMatchPreloaded = true;
        }
    }
}
