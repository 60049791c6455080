using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.UI.Controllers;
using UnityEngine;

namespace Assets.Scripts
{
    /// <summary>
    /// Contains static data about world names and the number of levels in each one, plus logic to read/write progress to PlayerPrefs and get world/level names.
    /// </summary>
    public static class WorldData
    {
        public const int MOVING_OBJECT_TYPE_COUNT = 5; // Animals only.

        /// <summary>
        /// Collision_1
        /// </summary>
        public const int FENCE_CATEGORY = 1;

        /// <summary>
        /// Collision_2
        /// </summary>
        public const int FENCE_LINE_CATEGORY = 1 << 1;

        /// <summary>
        /// Collision_3 - Animals.
        /// </summary>
        public const int MOVING_CATEGORY = 1 << 2;

        /// <summary>
        /// Collision_3 - Static
        /// </summary>
        public const int STATIC_CATEGORY = 1 << 3;
        /// <summary>
        /// All walls and other fences etc.
        /// </summary>
        public const int FENCE_MASK = 4;

        /// <summary>
        /// Lines players draw.
        /// </summary>
        public const int FENCE_LINE_MASK = 4;

        /// <summary>
        /// Mask for things like houses that animals should not walk over.
        /// </summary>
        public const int STATIC_MASK = 4;

        /// <summary>
        /// Mask for animals.
        /// </summary>
        public const int MOVING_MASK = 15;

        /// <summary>
        /// Animals should not collide with fences.
        /// </summary>
        public const int FENCE_GROUP_INDEX = -STATIC_CATEGORY;

        public const string MAIN_MENU_SCENE_NAME = "Menus";

        #region Scoring

        // Score calculation - bonus for finishing and more for getting sooner.
        private const int STARS_PER_LEVEL = 3;
        private const int POINTS_PER_SECOND_UNDER = 50;
        private const int POINTS_PER_FENCE_UNDER = 500;
        private const int COMPLETE_BONUS = 100;
        private const int POINTS_PER_STAR = 500;

        private static int[] STARS_REQUIRED_FOR_WORLD = new int[] { 0, 24, 48 };

        #endregion Scoring

        private static readonly LevelInfo[][] LEVEL_NAMES = new[]
            {
                //World 1
                new[]{
                    new LevelInfo("W01_Tut00", 40),
                    new LevelInfo("W01_Tut04", 400),
                    new LevelInfo("W01_Tut05", 350),
                    new LevelInfo("W01_Tut06", 100),
                    new LevelInfo("Path_1Fence", 0),
                    new LevelInfo("Path_ParkThePig", 0),
                    new LevelInfo("Fence_TriAgain", 0),
                    new LevelInfo("Path_Amazing", 0),
                    new LevelInfo("Fence_TriIng", 0),
                    new LevelInfo("Path_FirstAid", 0),
                    new LevelInfo("Fence_TightSqueeze", 0),
                    new LevelInfo("ShakeToWake", 0),
                    new LevelInfo("Path_TwinLengths", 0),
                    new LevelInfo("Fence_OverTheHedge", 0),
                    new LevelInfo("Fence_AlreadyFinished", 0),
                    new LevelInfo("Tripod", 0),
                    new LevelInfo("FenceStatic_BaconAndEggs", 0),
                    new LevelInfo("Fence_FastFeathers", 0),
                    new LevelInfo("FenceStatic_DavesAndGoliath", 0),
                    new LevelInfo("FenceStatic_ChainReaction", 0),
                    new LevelInfo("FenceStatic_Rebound", 0),
                    new LevelInfo("Fence_TwosCompany", 0),
                    new LevelInfo("FenceStatic_ReReBound", 0),
                    new LevelInfo("Fence_BowlMeOver", 0),
                },
                //World 2
                new[]{
                    new LevelInfo("JumpAround", 0),
                    new LevelInfo("ZagZig", 0),
                    new LevelInfo("OverTheMoon", 0),
                    new LevelInfo("Symmetry", 0),

                    new LevelInfo("Sorted", 0),
                    new LevelInfo("Just4", 0),
                    new LevelInfo("DragRace", 0),
                    new LevelInfo("Pie", 0),
                    new LevelInfo("JumpZee", 0),
                    new LevelInfo("AllApart", 0),

                    new LevelInfo("FastForward", 0),
                    new LevelInfo("Packing", 0),
                    new LevelInfo("GoJets", 0),
                    new LevelInfo("MusicalChairs", 0),

                    new LevelInfo("2by2", 0),
                    new LevelInfo("BackToBack", 0),
                    new LevelInfo("Timing", 0),

                    new LevelInfo("Orders", 0),
                    new LevelInfo("MuddledUp", 0),
                    new LevelInfo("Chicino", 0),

                    new LevelInfo("321", 0),
                    new LevelInfo("CornerZ", 0),
                    new LevelInfo("Trade", 0),
                    new LevelInfo("Noah", 0),
                },
                //World 3
                new[]{
                    new LevelInfo("ToTheBarn", 0),

                    new LevelInfo("Bodyguard", 0),
                    new LevelInfo("Precipitation", 0),

                    new LevelInfo("Snail", 0),
                    new LevelInfo("Mayhem", 0),

                    new LevelInfo("JumpIn", 0),
                    new LevelInfo("ChiChicks", 0),
                    new LevelInfo("HopSkipJump", 0),
                    new LevelInfo("PickADoor", 0),

                    new LevelInfo("Borders", 0),
                    new LevelInfo("EliteBeat", 0),
                    new LevelInfo("Precision", 0),
                    new LevelInfo("Realign", 0),

                    new LevelInfo("PassingThrough", 0),
                    new LevelInfo("Sudoku", 0),
                    new LevelInfo("SingledOut", 0),
                    new LevelInfo("Acrobats", 0),

                    new LevelInfo("Compass", 0),
                    new LevelInfo("OddOneOut", 0),

                    new LevelInfo("4by4", 0),
                    new LevelInfo("NeedForSpeed", 0),
                    new LevelInfo("Multitask", 0),

                    new LevelInfo("L", 0),
                    new LevelInfo("ProperPlace", 0),
                },
            };

        /// <summary>
        /// Returns stars for the given level, or defaultnumber if the level has not been visited at all.
        /// </summary>
        public static int GetStars(int worldNumber, int levelNumber, int defaultNumber)
        {
            string levelName = GetLevelName(worldNumber, levelNumber);
            return PlayerPrefConstants.GetIntOrDefault(levelName + "_Stars", defaultNumber);
        }

        public static int GetBestTime(int worldNumber, int levelNumber, int defaultNumber)
        {
            string levelName = GetLevelName(worldNumber, levelNumber);
            return PlayerPrefConstants.GetIntOrDefault(levelName, defaultNumber);
        }

        /// <summary>
        /// Calculates the total time in seconds to complete everything in the world. From the best times of each level.
        /// </summary>
        public static int GetWorldBestTime(int worldNumber)
        {
            int totalTime = 0;
            for (int ix = 0; ix < GetNumLevels(worldNumber); ix++)
            {
                totalTime += GetBestTime(worldNumber, ix, 0);
            }
            return totalTime;
        }

        /// <summary>
        /// Returns the total number of stars achieved in all levels of this world.
        /// </summary>
        public static int GetWorldStars(int worldNumber, out int lowestStarCount)
        {
            int totalStars = 0;
            lowestStarCount = STARS_PER_LEVEL;
            for (int ix = 0; ix < GetNumLevels(worldNumber); ix++)
            {
                int starsEarned = GetStars(worldNumber, ix, 0);
                lowestStarCount = Math.Min(starsEarned, lowestStarCount);
                totalStars += starsEarned;
            }
            return totalStars;
        }

        /// <summary>
        /// Sets the time and stars for a level. Overwrites best time if quicker, unless forceOverwrite is set to true, in which case stars and time will always be set.
        /// Returns true if new 'overall' best time, or level has not been stored yet.
        /// Sets the newBestTime variable itself to let the caller know if this is a new best time.
        /// </summary>
        public static bool SetTimeAndStars(int worldNumber, int levelNumber, int bestTime, int stars, out bool newBestTime, bool forceOverwrite = false)
        {
            bool setBestTime = true;
            bool setStars = true;

            int oldBestTime = GetBestTime(worldNumber, levelNumber, -1);

            if (!forceOverwrite)
            {
                int oldStars = GetStars(worldNumber, levelNumber, -1);

                if (bestTime >= oldBestTime && oldBestTime != -1)
                {
                    setBestTime = false;
                }
                if (stars <= oldStars)
                {
                    setStars = false; // no improvement
                }
            }

            if (setBestTime)
            {
                // Set complete for this world, if this is the last level of the world.
                if (levelNumber == GetNumLevels(worldNumber) - 1)
                {
                    PlayerPrefConstants.SetInt("W" + worldNumber.ToString("00") + "_Complete", bestTime == -1 ? 0 : 1);
                }

                PlayerPrefConstants.SetInt(GetLevelName(worldNumber, levelNumber), bestTime);
            }

            if (setStars)
            {
                PlayerPrefConstants.SetInt(GetLevelName(worldNumber, levelNumber) + "_Stars", stars);
            }


            newBestTime = bestTime < oldBestTime;

            return oldBestTime == -1 || bestTime < oldBestTime;
        }

        public static bool IsWorldComplete(int worldNumber)
        {
            // A total 'world complete' flag, stored rather than figured out each time.
            return PlayerPrefConstants.GetIntOrDefault("W" + worldNumber.ToString("00") + "_Complete", 0) == 1;
        }

        public static int CalculateScore(int secondsElapsed, int fencesUsed, int targetTime, int targetFences, int starsWon)
        {
            int sec = targetTime - secondsElapsed;
            if (sec < 0)
            {
                sec = 0;
            }

            return sec * POINTS_PER_SECOND_UNDER + COMPLETE_BONUS + starsWon * POINTS_PER_STAR;
        }

        public static string GetLevelName(int worldNumber, int levelNumber)
        {
            if (levelNumber >= GetNumLevels(worldNumber))
            {
                return null;
            }

            return LEVEL_NAMES[worldNumber][levelNumber].Name;
        }

        /// sorted smallest number (lowest time) to highest.
        public static int CalculateStars(int timeTaken, List<int> starTargetTimes)
        {
            for (int ix = 0; ix < starTargetTimes.Count; ix++)
            {
                if (timeTaken <= starTargetTimes[ix])
                {
                    return starTargetTimes.Count - ix;
                }
            }
            return 0;
        }

        public static int GetLevelNumberFromName(int worldNumber, string levelName)
        {
            for (int ix = 0; ix < LEVEL_NAMES[worldNumber].Length; ix++)
            {
                LevelInfo info = LEVEL_NAMES[worldNumber][ix];
                if (levelName.EndsWith(info.Name))
                {
                    return ix;
                }
            }
            return 0;
        }

        /// <summary>
        /// Locks all levels - bad if the game is open. But used for marketing etc.
        /// </summary>
        public static void LockAllLevels()
        {
            for (int worldIx = 0; worldIx < GetNumWorlds(); worldIx++)
            {
                for (int levelIx = 0; levelIx < GetNumLevels(worldIx); levelIx++)
                {
                    bool temp;
                    WorldData.SetTimeAndStars(worldIx, levelIx, -1, 0, out temp, true);
                }
            }
        }

        /// <summary>
        /// Unlocks all levels - bad if the game is open. But used for marketing etc.
        /// </summary>
        public static void UnlockAllLevels()
        {
            for (int worldIx = 0; worldIx < GetNumWorlds(); worldIx++)
            {
                for (int levelIx = 0; levelIx < GetNumLevels(worldIx); levelIx++)
                {
                    bool temp;
                    WorldData.SetTimeAndStars(worldIx, levelIx, 10000, 2, out temp, false);
                }
            }
        }

        #region Loading graphics
        /// <summary>
        /// Picks one of the PNGs in the Resources folder to be used as a loading image. Use with PNGTextureLoader class.
        /// </summary>
        public static string GetLoadingGraphicName()
        {
            // There are four of them at the moment - 00,01,02 and 03.
            int ixGraphic = ((int)(UnityEngine.Random.value * 4)) % 4;
            return "Loading_" + ixGraphic.ToString("00");
        }
        #endregion

        public static void ResetOtherPrefs()
        {
            PlayerPrefConstants.SetInt(PlayerPrefConstants.HAS_SEEN_HINTS, 0);

            for(int ix=0;ix<GetNumWorlds();ix++)
            {
                LevelSelectController.SetLevelSelectIndex(ix, 0);
            }
        }

        public static int GetNumLevels(int worldNumber)
        {
            return LEVEL_NAMES[worldNumber].Length;
        }

        public static int GetNumWorlds()
        {
            return LEVEL_NAMES.Length;
        }

        public static bool IsAGameLevel(string name)
        {
            foreach (var world in LEVEL_NAMES)
            {
                foreach (LevelInfo levelInfo in world)
                {
                    if (name.EndsWith(levelInfo.Name))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public static string GetWorldName(int worldNumber)
        {
            return "World" + (worldNumber + 1).ToString("00");
        }

        /// <summary>
        /// 3 stars per level.
        /// </summary>
        public static int GetNumStarsInGame()
        {
            int count = 0;

            for (int ix = 0; ix < GetNumWorlds(); ix++)
            {
                count += GetNumLevels(ix) * STARS_PER_LEVEL;
            }

            return count;
        }

        public static int GetStarsToUnlockWorld(int worldNumber)
        {
            return STARS_REQUIRED_FOR_WORLD[worldNumber];
        }

        public static int GetWorldNumberFromName(string loadedLevelName)
        {
            return int.Parse(loadedLevelName.Substring(1, 2)) - 1;
        }

        public static int GetNumPossibleStarsInWorld(int worldNumber)
        {
            return GetNumLevels(worldNumber) * STARS_PER_LEVEL;
        }

        public static void GetLevelData(string levelName, out int worldNumber, out int levelNumber)
        {
            for (int ixWorld = 0; ixWorld < LEVEL_NAMES.Length; ixWorld++)
            {
                var world = LEVEL_NAMES[ixWorld];
                for (int ixLevel = 0; ixLevel < world.Length; ixLevel++)
                {
                    var level = world[ixLevel];
                    if (levelName == level.Name)
                    {
                        worldNumber = ixWorld;
                        levelNumber = ixLevel;
                        return;
                    }
                }
            }

            worldNumber = -1;
            levelNumber = -1;
        }

        public static void DebugVerifyLevelData()
        {
            Dictionary<string, bool> d = new Dictionary<string, bool>();

            foreach (var world in LEVEL_NAMES)
            {
                foreach (LevelInfo levelInfo in world)
                {
                    d.Add(levelInfo.Name, true);
                }
            }
        }

        private class LevelInfo
        {
            private readonly string m_Name;
            private readonly string m_Filename;
            private readonly int m_MillisecondsForProAchievement;

            public LevelInfo(string name, int millisecondsForProAchievement)
            {
                m_Name = name;
                m_MillisecondsForProAchievement = millisecondsForProAchievement;
            }

            public string Name
            {
                get
                {
                    return m_Name;
                }
            }

            public int MillisecondsForProAchievement
            {
                get
                {
                    return m_MillisecondsForProAchievement;
                }
            }
        }
    }
}
