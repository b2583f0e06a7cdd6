/*
 * Picks a random set of discounted car indices and tracks a repeating three-day period, keeping
 * both in ObscuredPrefs so they survive restarts. On Awake the stored indices are loaded and then
 * the period is checked. Once its three days have run out, a new start mark is saved and a fresh
 * set is rolled and stored. Discounts are live for one day of each period, either the first day or
 * the last as discountInEndOfPeriod chooses, and CarDiscount combines that window with membership
 * in the current set.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class CarSaleSystem : MonoBehaviour
{
    private const string DISCOUNTED_CAR_INDICES_PPK = "indexArray";
    private const string START_COUNTING_PPK = "startCounting";

    private const long RESTART_TIMER_INTERVAL_IN_SECONDS = 3 * 24 * 60 * 60; // 3 days
    private const long SALE_INTERVAL_IN_SECONDS = 1 * 24 * 60 * 60; // 1 day

    /// <summary>
    /// Number of cars rolled per period; it must not exceed the length of saleCarsIndexes, or the
    /// draw indexes an empty list.
    /// </summary>
    [SerializeField] private int salesCount;
    [SerializeField] private int[] saleCarsIndexes;
    [SerializeField] private bool discountInEndOfPeriod = true;

    private int[] currentSalesCars;

    public long RemainingDiscountTimeInSeconds
    {
        get
        {
            // With end-of-period sales, TimeLeft of 1800 s gives 86400 - 84600 = 1800 s of
            // discount still left; the sale stays off while TimeLeft is above one day.
            if (discountInEndOfPeriod)
            {
                var result = SALE_INTERVAL_IN_SECONDS - TimeLeft();
                return result > 0 && result < SALE_INTERVAL_IN_SECONDS ? SALE_INTERVAL_IN_SECONDS - result : 0;
            }
            else
            {
                // Here result is the time elapsed since the start mark: 3600 s in gives 86400 -
                // 3600 = 82800 s of discount, and from one day on the result is 0.
                var result = RESTART_TIMER_INTERVAL_IN_SECONDS - TimeLeft();
                return result >= 0 && result < SALE_INTERVAL_IN_SECONDS ? SALE_INTERVAL_IN_SECONDS - result : 0;
            }
        }
    }
    public bool DiscountsAreActive => RemainingDiscountTimeInSeconds > 0;
    public int[] CurrentSalesCars => currentSalesCars;


    private long StratCountingTimeMarkInSeconds
    {
        get
        {
            return ObscuredPrefs.GetLong(START_COUNTING_PPK, 0);
        }
        set
        {
            ObscuredPrefs.SetLong(START_COUNTING_PPK, value);
        }
    }

    private void Awake()
    {
        LoadSales();
        CheckSalesAndTaimer();
    }

    private void LoadSales() 
    {
        // Indices are stored one byte each, mirroring IntArrayToByteArray on save.
        currentSalesCars = ByteArrayToIntArray(ObscuredPrefs.GetByteArray(DISCOUNTED_CAR_INDICES_PPK, 0, 0));
    }

    private void CheckSalesAndTaimer()
    {
        // The timer is checked only from Awake, so a new set is rolled only when the component
        // wakes after a period has ended.
        if (CheckTimer())
        {
            UpdateSales();
        }
    }

    private bool CheckTimer()
    {
        if (TimeLeft() <= 0)
        {
            StratCountingTimeMarkInSeconds = DateTime.Now.TimeInSeconds();
            return true;
        }

        return false;
    }

    private long TimeLeft()
    {
        // Seconds elapsed since the start mark are subtracted from three days and the result is
        // floored at 0, so 0 means the period is over.
        var result = RESTART_TIMER_INTERVAL_IN_SECONDS - (DateTime.Now.TimeInSeconds() - StratCountingTimeMarkInSeconds);
        return result <= 0 ? 0 : result;
    }

    private void UpdateSales()
    {
        // Drawing from a copy leaves the serialized candidates intact; removing each pick keeps
        // picks distinct unless the candidates themselves contain duplicates.
        var carIndexes = saleCarsIndexes.ToList();

        var newSaleCarIndexes = new int[salesCount];

        for (int i = 0; i < salesCount; i++)
        {
            var saleCarIndex = GetRandomIndexAndDeleteIt(carIndexes);
            newSaleCarIndexes[i] = saleCarIndex;
        }

        ObscuredPrefs.SetByteArray(DISCOUNTED_CAR_INDICES_PPK, IntArrayToByteArray(newSaleCarIndexes));

        currentSalesCars = newSaleCarIndexes;
    }

    public bool CarDiscount(int carIndex)
    {
        // All four must hold: a loaded set, a non-empty one, an open discount window, and the car
        // in the set.
        return currentSalesCars != null &&
            currentSalesCars.Length != 0 && 
            RemainingDiscountTimeInSeconds > 0 &&
            currentSalesCars.Any(t => t == carIndex);
    }

    private int GetRandomIndexAndDeleteIt(List<int> indexes)
    {
        // Random.Range with int bounds excludes the upper bound, so every list position can be
        // picked.
        var randomIndex = UnityEngine.Random.Range(0, indexes.Count);
        var carIndex = indexes[randomIndex];
        indexes.Remove(carIndex);

        return carIndex;
    }

    private byte[] IntArrayToByteArray(int[] intArray)
    {
        var byteArray = new byte[intArray.Length];

        for (int i = 0; i < intArray.Length; i++)
        {
            // Each index is cut to one byte, so only values 0 to 255 round-trip unchanged.
            byteArray[i] = (byte)intArray[i];
        }

        return byteArray;
    }
    private int[] ByteArrayToIntArray(byte[] byteArray)
    {
        var intArray = new int[byteArray.Length];

        for (int i = 0; i < byteArray.Length; i++)
        {
            intArray[i] = byteArray[i];
        }

        return intArray;
    }
}
