/*
 * Unity component managing a saved fuel count that races spend and that refills one unit per 15
 * minutes, up to 10. The count and a refill mark in minutes live in obscured player prefs. The
 * property setter clamps, saves and raises FuelCountUpdated so the label and popup follow. Refills
 * are checked in Start, on each race request, and once more after a delay timed to the next
 * refill.
 */
using System;
using System.Threading.Tasks;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class FuelSystem : MonoBehaviour
{
    public static event Action<int> FuelCountUpdated;


    [SerializeField] private Text fuelCountText;
    [SerializeField] private GameObject lowFuelPopup;
    [SerializeField] private Text popupHeaderText;
    [SerializeField] private Text timeToUpdateFuelText;
    private System.Timers.Timer timer;

    private const int MAX_FREE_FUEL_VALUE = 10;
    private const string FUEL_COUNT_PPK = "fuelCount";
    private const string LAST_TIME_MARK_IN_M_PPK = "lastZeroFuelTime";
    private const int INTERVAL_IN_MINUTES = 15;

    public static int FuelCount
    {
        get
        {
            // -1 marks a missing key, so the default of 10 is saved and returned without raising
            // the update event.
            int fuelCount = ObscuredPrefs.GetInt(FUEL_COUNT_PPK, -1);
            if (fuelCount == -1)
            {
                ObscuredPrefs.SetInt(FUEL_COUNT_PPK, MAX_FREE_FUEL_VALUE);
                return MAX_FREE_FUEL_VALUE;
            }
            else
            {
                return fuelCount;
            }
        }
        set
        {
            var fuelCount = value >= 0 ? value : 0;
            ObscuredPrefs.SetInt(FUEL_COUNT_PPK, fuelCount);
            FuelCountUpdated?.Invoke(fuelCount);
        }
    }
    
    private void Start()
    {
        // The refill runs before subscribing, so its event reaches no handler here, and the
        // explicit call below draws the label once.
        TryFreeUpgradeFuel();
        OnFuelCountUpdated(FuelCount);

        FuelCountUpdated += OnFuelCountUpdated;
        StartAsyncTimer();
    }

    private void OnFuelCountUpdated(int fuelCount)
    {
        fuelCountText.text = $"{fuelCount}";

        // Only an exactly full count closes the popup, so counts above 10 from rewards leave it as
        // it is.
        if (fuelCount == MAX_FREE_FUEL_VALUE)
        {
            FuelPopupToggle(false);
        }
    }

    public static void RewardAd()
    {
        // Not capped, so rewards can raise the count above the free maximum.
        FuelCount++;
    }

    
    public void ShowRewardAd()
    {
        RewardAd();
    }
    
    private async void StartAsyncTimer()
    {
        // Minutes left become milliseconds plus 100; for example, 5 minutes gives 300100. A mark
        // older than the interval gives a negative value, which is clamped to 0. This schedules a
        // single refill check, not a repeating one.
        var timerTimeMs = CalculateTimeInMinutesToUpdateFuel() * 60 * 1000 + 100;
        if (timerTimeMs < 0)
        {
            timerTimeMs = 0;
        }
        
        await Task.Run(() => Task.Delay(timerTimeMs));
        TryFreeUpgradeFuel();
    }



    public bool CanStartRace()
    {
        TryFreeUpgradeFuel();
        
        if (FuelCount <= 0)
        {
            FuelPopupToggle(true);
            return false;
        }
        else
        {
            FuelCount--;
            return true;
        }
    }

    public void FuelPopupToggle(bool toggle)
    {
        lowFuelPopup.SetActive(toggle);

        if (toggle)
        {
            ShowPopupTexts();
        }
    }

    private void ShowPopupTexts()
    {
        if (FuelCount <= 0)
        {
            popupHeaderText.text = "not enough fuel!";
            
            var timeToGetFuel = CalculateTimeInMinutesToUpdateFuel();
            
            // Splits the minutes into hours and remainder; for example, 12 gives 0h 12m.
            var hourLeft = timeToGetFuel / 60;
            int minutesLeft = timeToGetFuel - hourLeft * 60;

            timeToUpdateFuelText.text = $"Refill fuel free in <i>{hourLeft}h {minutesLeft}m</i>";
        }
        else
        {
            timeToUpdateFuelText.text = "";
            popupHeaderText.text = "replenish fuel";
        }
    }

    private int CalculateTimeInMinutesToUpdateFuel()
    {
        // Interval minus minutes since the mark; for example, a mark set 4 minutes ago gives 11.
        // With no stored mark, the result is negative.
        return  (int)(INTERVAL_IN_MINUTES - (NowTimeInMinutes() - ObscuredPrefs.GetLong(LAST_TIME_MARK_IN_M_PPK, 0)));
    }

    private void OnDestroy()
    {
        FuelCountUpdated -= OnFuelCountUpdated;
    }

    private void TryFreeUpgradeFuel()
    {
        // Above the maximum, nothing is added and the mark stays unchanged.
        if (FuelCount > MAX_FREE_FUEL_VALUE)
        {
            return;
        }
        
        long lastZeroFuelTimeInMin = ObscuredPrefs.GetLong(LAST_TIME_MARK_IN_M_PPK, 0);
        long nowInMinutes = NowTimeInMinutes();
        long timeDiff = nowInMinutes - lastZeroFuelTimeInMin;

        // A negative difference means the clock is earlier than the mark; with the count below the
        // maximum, nothing is added but the mark is reset.
        if (timeDiff >= INTERVAL_IN_MINUTES || (timeDiff < 0 && FuelCount < MAX_FREE_FUEL_VALUE))
        {
            // Adds one unit per full interval, capped at the maximum; for example, count 3 and 40
            // minutes elapsed gives 3 + 2 = 5, and the leftover 10 minutes are dropped because the
            // mark resets to now.
            int newFuelValue = FuelCount + (int)(Math.Max(timeDiff, 0) / INTERVAL_IN_MINUTES);
            if (newFuelValue > MAX_FREE_FUEL_VALUE)
            {
                newFuelValue = MAX_FREE_FUEL_VALUE;
            }
            
            FuelCount = newFuelValue;
            ObscuredPrefs.SetLong(LAST_TIME_MARK_IN_M_PPK, NowTimeInMinutes());
        }
        else if (timeDiff < INTERVAL_IN_MINUTES && FuelCount < MAX_FREE_FUEL_VALUE)
        {
            var freeFuelOverNinety = MAX_FREE_FUEL_VALUE - 1;
            if (FuelCount >= freeFuelOverNinety)
            {
                var lastMinute = (MAX_FREE_FUEL_VALUE - FuelCount) * INTERVAL_IN_MINUTES 
                                    + INTERVAL_IN_MINUTES - timeDiff;
                
                var dateTime = DateTime.Now.AddMinutes(lastMinute);
            }
            else
            {
                var dateTime = DateTime.Now.AddMinutes(INTERVAL_IN_MINUTES - (double)timeDiff);
            }
        }
    }

    /// <summary>
    /// Whole minutes since year 1 on the local clock, the same unit as the stored mark.
    /// </summary>
    public static long NowTimeInMinutes()
    {
        return DateTime.Now.Ticks / TimeSpan.TicksPerMinute;
    }
}
