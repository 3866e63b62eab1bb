/*
 * Tracks the player's regenerating energy and the unlimited-lives period, and drives the energy
 * button, the counter text, the heart icon and the infinity display. Energy and the last refill
 * time are stored on PlayerManager.Instance.CurrentPlayer, with the time kept as a DateTime binary
 * value. The time elapsed since that stamp, divided by the shared static cooldown, gives the
 * number of points earned. RefillEnergyOnEnterGameState seeds the local count and timer,
 * UpdateEnergyController then reconciles them with the clock and switches the unlimited-lives
 * display, and AddEnergy applies gains and spends. The static methods work on player data alone,
 * so the lives-full notification can be scheduled without an instance.
 */
using Titan.Localization;
using Titan.Managers;
using Titan.Misc;
using UnityEngine;
using UnityEngine.UI;
namespace Titan.Ui
{
    public class EnergyController : MonoBehaviour
    {
        #region Reference Variables
        [SerializeField]
        private UiButton energyButton;
        [SerializeField]
        private Text energyText;
        [SerializeField]
        private Sprite energyContainerSprite;
        [SerializeField]
        private Sprite energyMaxContainerSprite;
        //Hearth
        [SerializeField]
        private Image energyHearth;
        [SerializeField]
        private Sprite energyHearthFull;
        [SerializeField]
        private Sprite energyHearthZero;
        [SerializeField]
        private HeartbeatAnimator heartbeatAnimator;
        //Infinity Lives
        [SerializeField]
        private GameObject infinitySign;
        [SerializeField]
        private GameObject infiniteEnergyBar;
        [SerializeField]
        private Text infiniteEnergyText;
        #endregion

        #region Private Variables
        /// <summary>
        /// Local copy of the player's energy count, kept in step with CurrentPlayer.Energy.
        /// </summary>
        private int currentEnergy;
        /// <summary>
        /// Seconds until the next energy point in the current interval. It is reset to a full
        /// cooldown whenever energy is at max.
        /// </summary>
        private float refillEnergyTimer;
        /// <summary>
        /// The maxEnergy value last written into the counter text. UpdateEnergyController compares
        /// it with maxEnergy to notice a changed cap.
        /// </summary>
        private int startingMaxEnergy;
        /// <summary>
        /// The cap and the refill cooldown in seconds are static so the static helpers can use
        /// them. Every instance shares them, and they are set through the static properties. The
        /// cooldown is used as a divisor, so it needs a positive value before any refill math runs.
        /// </summary>
        private static int maxEnergy;
        private static int refillEnergyCooldown;
        //Infinite Lives
        private bool infiniteLivesActive;

        /// <summary>
        /// Whole seconds last shown in the unlimited-lives countdown, so the text is rebuilt only
        /// when the second changes.
        /// </summary>
        private int cachedUnlimitedLivesSeconds;
        #endregion

        #region Properties
        public UiButton EnergyButton { get { return energyButton; } }
        public int CurrentEnergy { get { return currentEnergy; } }

        public static int MaxEnergy { get { return maxEnergy; } set { maxEnergy = value; } }
        public static int RefillEnergyCooldown { get { return refillEnergyCooldown; } set { refillEnergyCooldown = value; } }

        public float RefillEnergyTimer { get { return refillEnergyTimer; } set { refillEnergyTimer = value; } }
        #endregion

        #region Public Methods
        /// <summary>
        /// Restores the energy earned while away. A stored refill time of 0 means there is no stamp
        /// yet, so the player starts at full energy with a fresh stamp.
        /// </summary>
        public void RefillEnergyOnEnterGameState()
        {
            currentEnergy = PlayerManager.Instance.CurrentPlayer.Energy;
            if (PlayerManager.Instance.CurrentPlayer.LastEnergyRefillDateTime != 0)
            {
                System.DateTime currTime = System.DateTime.Now;
                System.DateTime lastRefillTime = System.DateTime.FromBinary(PlayerManager.Instance.CurrentPlayer.LastEnergyRefillDateTime);
                if (currTime > lastRefillTime)
                {
                    //Calculate timer
                    System.TimeSpan timeDifference = currTime - lastRefillTime;
                    float timeDiffSeconds = (float)timeDifference.TotalSeconds;
                    // Each full cooldown that has elapsed grants one point. Example: with a 1800 s
                    // cooldown and 4000 s elapsed, energy goes up by 2, the remainder is 400 s and
                    // the timer is 1400 s. The stamp moves back to now minus 400 s so the partial
                    // interval carries over.
                    currentEnergy += (int)(timeDiffSeconds / refillEnergyCooldown);
                    if (currentEnergy < maxEnergy)
                    {
                        float remainder = timeDiffSeconds % refillEnergyCooldown;
                        refillEnergyTimer = refillEnergyCooldown - remainder;

                        lastRefillTime = currTime.AddSeconds(-remainder);
                        PlayerManager.Instance.CurrentPlayer.LastEnergyRefillDateTime = lastRefillTime.ToBinary();
                    }
                    else
                    {
                        currentEnergy = maxEnergy;
                        OnMaxEnergy();
                    }
                    PlayerManager.Instance.CurrentPlayer.Energy = currentEnergy;
                }
                else
                {
                    // The stamp lies in the future, for example because the clock moved back, so
                    // the interval restarts from now.
                    PlayerManager.Instance.CurrentPlayer.LastEnergyRefillDateTime = currTime.ToBinary();
                    refillEnergyTimer = refillEnergyCooldown;
                }
            }
            else
            {
                PlayerManager.Instance.CurrentPlayer.LastEnergyRefillDateTime = System.DateTime.Now.ToBinary();
                currentEnergy = maxEnergy;
                PlayerManager.Instance.CurrentPlayer.Energy = currentEnergy;
                refillEnergyTimer = refillEnergyCooldown;
            }

            SetEnergyText(currentEnergy);
            // Below max the button is re-enabled with the normal sprite. At max, OnMaxEnergy locks
            // it.
            if (currentEnergy != maxEnergy)
            {
                energyButton.image.sprite = energyContainerSprite;
                energyButton.interactable = true;
            }
            else
                OnMaxEnergy();
        }

        /// <summary>
        /// Reconciles energy with the clock on each call and switches between the normal and the
        /// unlimited-lives display. It recomputes refillEnergyTimer on every call for the
        /// countdown. It writes energy and the stamp only when at least one point was earned.
        /// </summary>
        public void UpdateEnergyController()
        {
            Player currPlayer = PlayerManager.Instance.CurrentPlayer;

            //Check if maxEnergy has been changed and update the text if neccessary
            if (startingMaxEnergy != maxEnergy)
            {
                //check if currEnergy is over new MaxEnergy
                if (currPlayer.Energy > maxEnergy)
                    currPlayer.Energy = maxEnergy;
                // A changed cap clamps the stored energy down to it and refreshes the text, which
                // also records the new cap.
                SetEnergyText(currPlayer.Energy);
                startingMaxEnergy = maxEnergy;
            }

            currentEnergy = currPlayer.Energy;

            System.DateTime currTime = System.DateTime.Now;
            System.DateTime lastRefillTime = System.DateTime.FromBinary(currPlayer.LastEnergyRefillDateTime);
            if (currTime > lastRefillTime)
            {
                //Calculate timer
                System.TimeSpan timeDifference = currTime - lastRefillTime;
                float timeDiffSeconds = (float)timeDifference.TotalSeconds;

                float remainder = timeDiffSeconds % refillEnergyCooldown;
                refillEnergyTimer = refillEnergyCooldown - remainder;
                int plusAmount = (int)(timeDiffSeconds / refillEnergyCooldown);
                currentEnergy += plusAmount;
                // When the sum reaches the cap, the stamp is set to now instead of being
                // back-dated, so no partial interval is carried while energy is full.
                if (plusAmount > 0)
                {
                    if (currentEnergy < maxEnergy)
                    {
                        lastRefillTime = currTime.AddSeconds(-remainder);
                        currPlayer.LastEnergyRefillDateTime = lastRefillTime.ToBinary();
                    }
                    else
                    {
                        currentEnergy = maxEnergy;
                        OnMaxEnergy();
                        currPlayer.LastEnergyRefillDateTime = currTime.ToBinary();
                    }
                    currPlayer.Energy = currentEnergy;
                    SetEnergyText(currentEnergy);
                }
            }
            else
            {
                currPlayer.LastEnergyRefillDateTime = currTime.ToBinary();
                refillEnergyTimer = refillEnergyCooldown;
            }

            //Check for infinite lives
            if (UnlimitedLives() == true)
            {
                // infiniteLivesActive makes the display objects switch only when the state
                // changes. The countdown text is refreshed on every call while the period is
                // active.
                if (infiniteLivesActive == false)
                {
                    infinitySign.SetActive(true);
                    energyButton.image.enabled = false;
                    energyText.gameObject.SetActive(false);
                    infiniteEnergyBar.SetActive(true);
                }
                infiniteLivesActive = true;
                SetUnlimitedLivesTimeLeftText();
            }
            else
            {
                if (infiniteLivesActive == true)
                {
                    infinitySign.SetActive(false);
                    energyButton.image.enabled = true;
                    energyText.gameObject.SetActive(true);
                    infiniteEnergyBar.SetActive(false);
                }
                infiniteLivesActive = false;
            }
        }

        /// <summary>
        /// Formats the time left until UnlimitedLivesUntilDateTime as hh:mm:ss with zero padding.
        /// Example: 3725 s gives 1 h, 2 min and 5 s, shown as 01:02:05.
        /// </summary>
        public void SetUnlimitedLivesTimeLeftText()
        {
            Player currPlayer = PlayerManager.Instance.CurrentPlayer;
            System.DateTime infiniteLivesTime = System.DateTime.FromBinary(currPlayer.UnlimitedLivesUntilDateTime);

            float secondsLeft = (float)(infiniteLivesTime - System.DateTime.Now).TotalSeconds;

            int curSeconds = (int)secondsLeft;

            if (curSeconds != cachedUnlimitedLivesSeconds)
            {
                cachedUnlimitedLivesSeconds = curSeconds;
                int hours = curSeconds / 3600;
                int minutes = (curSeconds % 3600) / 60;
                int seconds = curSeconds % 60;


                // The shared Utility.StringBuilder is reused, so its length is cleared first.
                System.Text.StringBuilder infoText = Utility.StringBuilder;
                infoText.Length = 0;

                if (hours < 10)
                    infoText.Append("0");
                infoText.Append(hours.ToString());
                infoText.Append(":");
                if (minutes < 10)
                    infoText.Append("0");
                infoText.Append(minutes.ToString());
                infoText.Append(":");
                if (seconds < 10)
                    infoText.Append("0");
                infoText.Append(seconds.ToString());

                string text = infoText.ToString();
                infiniteEnergyText.text = text;
            }
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// True while the stored end of the unlimited-lives period is later than now.
        /// </summary>
        public static bool UnlimitedLives()
        {
            System.DateTime currTime = System.DateTime.Now;
            System.DateTime infiniteLivesTime = System.DateTime.FromBinary(PlayerManager.Instance.CurrentPlayer.UnlimitedLivesUntilDateTime);

            if (infiniteLivesTime > currTime)
                return true;
            return false;
        }

        /// <summary>
        /// Applies earned refills to player data without touching any UI, and returns whether at
        /// least one point was earned. Below the cap the stamp is back-dated by the remainder, as
        /// in the instance methods. At the cap, energy is set to maxEnergy and the stamp is left
        /// unchanged.
        /// </summary>
        public static bool CheckEnergyRefill()
        {
            System.DateTime currTime = System.DateTime.Now;
            System.DateTime lastRefillTime = System.DateTime.FromBinary(PlayerManager.Instance.CurrentPlayer.LastEnergyRefillDateTime);

            //Calculate timer
            System.TimeSpan timeDifference = currTime - lastRefillTime;
            float timeDiffSeconds = (float)timeDifference.TotalSeconds;

            int plusAmount = (int)(timeDiffSeconds / refillEnergyCooldown);
            if (plusAmount > 0)
            {
                int energy = PlayerManager.Instance.CurrentPlayer.Energy;
                energy += plusAmount;
                if (energy < maxEnergy)
                {
                    PlayerManager.Instance.CurrentPlayer.Energy = energy;
                    float remainder = timeDiffSeconds % refillEnergyCooldown;

                    lastRefillTime = currTime.AddSeconds(-remainder);
                    PlayerManager.Instance.CurrentPlayer.LastEnergyRefillDateTime = lastRefillTime.ToBinary();
                }
                else
                    PlayerManager.Instance.CurrentPlayer.Energy = maxEnergy;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Positive amounts add energy and clamp it to the cap. Zero or negative amounts spend
        /// energy, with a floor of 0. Spending from full starts a new refill interval now. Example:
        /// with max 5 and energy 5, an amount of -1 stamps now and leaves 4. With energy 0 and
        /// amount -1 the sum is -1, which fails the &gt; -1 test, so energy stays 0.
        /// </summary>
        public void AddEnergy(int amount)
        {
            if (amount > 0)
            {
                currentEnergy += amount;

                if (currentEnergy >= maxEnergy)
                {
                    currentEnergy = maxEnergy;
                    OnMaxEnergy();
                }
            }
            else
            {
                if (currentEnergy == maxEnergy)
                {
                    PlayerManager.Instance.CurrentPlayer.LastEnergyRefillDateTime = System.DateTime.Now.ToBinary();
                }

                currentEnergy = (currentEnergy + amount) > -1 ? (currentEnergy + amount) : 0;

                if (currentEnergy != maxEnergy)
                {
                    energyButton.image.sprite = energyContainerSprite;
                    energyButton.interactable = true;
                }
            }
            PlayerManager.Instance.CurrentPlayer.Energy = currentEnergy;
            SetEnergyText(currentEnergy);
        }

        /// <summary>
        /// Extends an active unlimited-lives period by two hours, or starts one from now if it has
        /// lapsed. It also tops up energy through AddEnergy.
        /// </summary>
        public void AddUnlimitedLivesFor2Hours()
        {
            System.DateTime currTime = System.DateTime.Now;
            System.DateTime infiniteLivesTime = System.DateTime.FromBinary(PlayerManager.Instance.CurrentPlayer.UnlimitedLivesUntilDateTime);

            if (infiniteLivesTime < currTime)
                infiniteLivesTime = currTime.AddHours(2);
            else
                infiniteLivesTime = infiniteLivesTime.AddHours(2);

            AddEnergy(maxEnergy);
            PlayerManager.Instance.CurrentPlayer.UnlimitedLivesUntilDateTime = infiniteLivesTime.ToBinary();
        }

        /// <summary>
        /// Sets the full-energy state: the timer goes back to a full cooldown, the max sprite is
        /// shown and the button is disabled.
        /// </summary>
        public void OnMaxEnergy()
        {
            refillEnergyTimer = refillEnergyCooldown;
            energyButton.image.sprite = energyMaxContainerSprite;
            energyButton.interactable = false;
        }

        /// <summary>
        /// Writes "value / max" and records the cap shown in startingMaxEnergy. The heartbeat plays
        /// with the empty-heart sprite only at 0 energy.
        /// </summary>
        public void SetEnergyText(int value)
        {
            energyText.text = (value) + " / " + maxEnergy;
            startingMaxEnergy = maxEnergy;
            if (value == 0)
            {
                heartbeatAnimator.Play();
                energyHearth.sprite = energyHearthZero;
            }
            else
            {
                heartbeatAnimator.Stop();
                energyHearth.sprite = energyHearthFull;
            }
        }

        /// <summary>
        /// Applies pending refills first so that energy and the stamp are current. It then
        /// schedules the lives-full notification for the seconds still needed to reach the cap.
        /// Example: with max 5, energy 3 and an 1800 s cooldown, the total is 3600 s; subtracting
        /// the 400 s already spent in the current interval leaves 3200 s. At full energy nothing is
        /// scheduled.
        /// </summary>
        public static void SetLivesFullNotification()
        {
            CheckEnergyRefill();

            int playerEnergy = PlayerManager.Instance.CurrentPlayer.Energy;
            if (playerEnergy < maxEnergy)
            {
                int timeLeft = (maxEnergy - playerEnergy) * refillEnergyCooldown;

                System.DateTime currTime = System.DateTime.Now;
                System.DateTime lastRefillTime = System.DateTime.FromBinary(PlayerManager.Instance.CurrentPlayer.LastEnergyRefillDateTime);

                System.TimeSpan timeDifference = currTime - lastRefillTime;

                float timeDiffSeconds = (float)timeDifference.TotalSeconds;

                timeLeft -= (int)timeDiffSeconds;

                NotificationManager.Instance.SetNotification(NotificationManager.NotificationType.LivesFull, timeLeft);
            }
        }
        /// <summary>
        /// Removes any pending lives-full notification.
        /// </summary>
        public static void CanceLivesFullNotification()
        {
            NotificationManager.Instance.CancelNotification(NotificationManager.NotificationType.LivesFull);
        }
        #endregion
    }
}
