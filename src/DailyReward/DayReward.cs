/*
 * Serializable inspector data for one day's payout: coin and fuel amounts, where zero means
 * nothing is paid or shown, and an optional special prize that may be null.
 */
using UnityEngine;
using UnityTemplateProjects.LootboxMechanic.Data;

namespace DailyReward
{
    [System.Serializable]
    public class DayReward
    {
        [SerializeField]
        private int coinsCount;
        public int CoinsCount
        {
            get => coinsCount;
            set => coinsCount = value;
        }
        [SerializeField]
        private int fuelCount;
        public int FuelCount
        {
            get => fuelCount;
            set => fuelCount = value;
        }
        [SerializeField]
        private Prize specialPrize;
        public Prize SpecialPrize
        {
            get => specialPrize;
            set => specialPrize = value;
        }
    }
}
