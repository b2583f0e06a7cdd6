// The host's part: the project's ScriptableObject assets, made once and shared by every scene, as asset files are.
using System.Collections.Generic;
using CarTraficSystem;
using Levels;
using UnityEngine;
using UnityTemplateProjects;
using UnityTemplateProjects.LootboxMechanic.Data;

namespace Example
{
    /// <summary>
    /// Shared assets built on first read and kept for the rest of the run, so every scene built
    /// afterwards gets the same instance. The == null checks use Unity's object equality, so an
    /// instance that was destroyed reads as null and is built again.
    /// </summary>
    public static class Assets
    {
        static LevelsSO levels;
        static NamesSO names;
        static PathSystemEvents pathSystemEvents;
        static IconsToMisteryBox icons;

        /// <summary>Four drift levels (all on map 0); levels 2 and 4 give a special prize.</summary>
        public static LevelsSO Levels
        {
            get
            {
                if (levels == null)
                {
                    levels = ScriptableObject.CreateInstance<LevelsSO>();
                    levels.name = "LevelsSO";
                    Level[] list =
                    {
                        Level(60, 2000, 500, null),
                        Level(60, 4000, 800, Prize(PrizeType.Wheel, "Rim #3", "CAR_0", null, null, 3)),
                        Level(90, 8000, 1200, null),
                        Level(90, 15000, 2000, Prize(PrizeType.Engine, "Power +40", "CAR_0", null, "PowerIncrease", 40)),
                    };
                    // Build.Set fills fields by their names, so each string must match the
                    // LevelsSO field exactly.
                    Build.Set(levels, "levels", list);
                    // levelsCount is taken from the array so it always equals the number of
                    // levels.
                    Build.Set(levels, "levelsCount", list.Length);
                    // There is one map sprite, and every level uses MapIndex 0, so
                    // MapSprites[MapIndex] stays in range.
                    Build.Set(levels, "mapCount", 1);
                    Build.Set(levels, "mapSprites", new[] { Build.Sprite("map0") });
                }
                return levels;
            }
        }

        /// <summary>Names for the finish list's bots.</summary>
        public static NamesSO Names
        {
            get
            {
                if (names == null)
                {
                    names = ScriptableObject.CreateInstance<NamesSO>();
                    names.name = "NamesList";
                    Build.Set(names, "names", new[] { "Alex", "Mika", "Rin", "Sasha", "Kenji", "Nora", "Leo", "Ivy" });
                }
                return names;
            }
        }

        public static PathSystemEvents PathSystemEvents
        {
            get
            {
                if (pathSystemEvents == null)
                {
                    pathSystemEvents = ScriptableObject.CreateInstance<PathSystemEvents>();
                    pathSystemEvents.name = "PathSystemEvents";
                }
                return pathSystemEvents;
            }
        }

        /// <summary>Blank icons for prizes: customisation parts and wheels.</summary>
        public static IconsToMisteryBox Icons
        {
            get
            {
                if (icons == null)
                {
                    icons = ScriptableObject.CreateInstance<IconsToMisteryBox>();
                    icons.name = "IconsToMisteryBox";
                    Build.Set(icons, "customizationPartsSprites", new[] { Build.Sprite("part0"), Build.Sprite("part1"), Build.Sprite("part2") });
                    Build.Set(icons, "wheelSprites", new[] { Build.Sprite("wheel0"), Build.Sprite("wheel1"), Build.Sprite("wheel2") });
                }
                return icons;
            }
        }

        /// <summary>
        /// A prize as the Inspector holds it. key is the car object name ("CAR_" + slot) the car reads
        /// its prefs under; key2 a body part name; part an engine tuning key.
        /// </summary>
        public static Prize Prize(PrizeType type, string name, string key, string key2, string part, int value)
        {
            Prize p = new Prize { Type = type, PrizeName = name, Key = key, Key2 = key2, EnginePart = part, Value = value };
            // Wheel prizes use the first wheel sprite and Coins prizes the "coins" sprite. Engine
            // and BodyPart prizes use the first customisation part sprite. Reading Icons here
            // builds that asset if needed, so this method has no setup order.
            p.PrizeSprite = type == PrizeType.Wheel ? Icons.WheelSprites[0] : type == PrizeType.Coins ? Build.Sprite("coins") : Icons.CustomizationPartsSprites[0];
            // Only Engine prizes get an icon offset and size; other types keep the Prize defaults.
            if (type == PrizeType.Engine)
            {
                p.IconPostion = new Vector2(0, 10);
                p.IconSizeDelta = new Vector2(60, 60);
            }
            return p;
        }

        /// <summary>The Big box: two prizes of each type, for the first car slot.</summary>
        public static List<Prize> BigBoxPrizes()
        {
            // Each call returns a new list of new Prize objects, so a caller can remove won prizes
            // without changing what other callers see.
            return new List<Prize>
            {
                Prize(PrizeType.Coins, "5,000 C", null, null, null, 5000),
                Prize(PrizeType.Coins, "20,000 C", null, null, null, 20000),
                Prize(PrizeType.Engine, "Power +60", "CAR_0", null, "PowerIncrease", 60),
                Prize(PrizeType.Engine, "Grip +35", "CAR_0", null, "GripIncrease", 35),
                Prize(PrizeType.Wheel, "Rim #4", "CAR_0", null, null, 4),
                Prize(PrizeType.Wheel, "Rim #5", "CAR_0", null, null, 5),
                Prize(PrizeType.BodyPart, "Wing spoiler", "CAR_0", "Spoiler", null, 2),
                Prize(PrizeType.BodyPart, "Race front bumper", "CAR_0", "Front Bumper", null, 2),
            };
        }

        static Level Level(int seconds, int points, int coins, Prize prize)
        {
            // MapIndex is always 0 to match the single map sprite set in Levels.
            return new Level { TimeInSeconds = seconds, PointsToWin = points, CoinsReward = coins, MapIndex = 0, Prize = prize };
        }
    }
}
