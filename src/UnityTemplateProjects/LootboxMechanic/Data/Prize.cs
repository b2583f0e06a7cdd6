/*
 * Inspector-serialized data for the loot box mechanic. A Box holds its type, a mutable list of
 * prizes and an attempt count. A Prize describes one reward: its type, sprite, name, string keys,
 * value and icon layout. Box hands out a uniformly random entry of its list, and the mystery box
 * controller removes won entries from that same list, so later draws come from fewer prizes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace UnityTemplateProjects.LootboxMechanic.Data
{
    [Serializable]
    /// <summary>
    /// Класс, представляющий коробку с призами, из которой будут выбираться призы при попытке
    /// </summary>
    public class Box
    {
        [SerializeField]
        private BoxType boxType;
        public BoxType BoxType => boxType;

        [SerializeField]
        private List<Prize> prizes;
        public List<Prize> Prizes
        {
            get => prizes;
            set => prizes = value;
        }

        [SerializeField]
        private int numberOfAttempts;

        public int NumberOfAttempts
        {
            get => numberOfAttempts;
            set => numberOfAttempts = value;
        }

        public Box(BoxType boxType, List<Prize> prizes, int numberOfAttempts)
        {
            this.boxType = boxType;
            // The list reference is stored, not copied, so removals made through Prizes also
            // change the list passed in.
            this.prizes = prizes;
            this.numberOfAttempts = numberOfAttempts;
        }
        
        //Получить случайный приз из текущей коробки
        public Prize GetRandomPrize()
        {
            // Random.Range with int arguments excludes the upper bound, so every index from 0 to
            // Count - 1 is equally likely. With an empty list, indexing at 0 throws.
            var randomPrizeIndex = Random.Range(0, Prizes.Count);

            return Prizes[randomPrizeIndex];
        }
    }
    
    [Serializable]
    /// <summary>
    /// класс, представляющий приз
    /// </summary>
    public class Prize
    {
        [SerializeField] 
        private PrizeType type;

        public PrizeType Type { get => type; set => type = value; }

        [SerializeField] 
        private Sprite prizeSprite;

        public Sprite PrizeSprite { get => prizeSprite; set => prizeSprite = value; }

        [SerializeField] 
        private string prizeName;

        public string PrizeName { get => prizeName; set => prizeName = value; }

        [SerializeField]
        private string key;

        public string Key { get => key; set => key = value; }

        [SerializeField]
        private string key2;

        public string Key2 { get => key2; set => key2 = value; }

        [SerializeField] 
        private string prizeEnginePart;

        public string EnginePart { get => prizeEnginePart; set => prizeEnginePart = value; }

        [SerializeField]
        private int val;

        public int Value { get => val; set => val = value; }

        /// <summary>
        /// IconPostion and IconSizeDelta are applied only to Engine prizes, both in the daily
        /// reward cell and in the mystery box prize panel.
        /// </summary>
        [SerializeField] 
        private Vector2 iconPostion;
        public Vector2 IconPostion { get => iconPostion; set => iconPostion = value; }

        [SerializeField] 
        private Vector2 iconSizeDelta;
        public Vector2 IconSizeDelta { get => iconSizeDelta; set => iconSizeDelta = value; }
    }
}
