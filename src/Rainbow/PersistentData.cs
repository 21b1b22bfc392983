/*
 * Reads and writes the player's saved progress through ES2, one value per tag inside the same data
 * file. Every Load method first checks that its key exists. If it does not, the method returns a
 * built-in default without saving it, so a fresh install reads open level 0, 100 coins, three of
 * each booster, ad flag 1, an empty session id, and 0 stars and score for every level. All keys
 * are built by the private Identifier method, so its strings must stay stable or saved values stop
 * being found.
 */
using UnityEngine;

namespace Rainbow
{
    public class PersistentData
    {
        /// <summary>
        /// Every key is this file name followed by a ?tag= suffix, so all values land in one ES2
        /// file; changing it leaves existing saves under keys nothing reads.
        /// </summary>
        public const string mDataFile = "data.txt";

        public PersistentData()
        {
        }

        #region Open Level

        public static int LoadOpenLevel()
        {
            if (ES2.Exists(Identifier(Tag.OpenLevel)))
            {
                return ES2.Load<int>(Identifier(Tag.OpenLevel));
            }
            return 0;
        }

        public static void SaveOpenLevel(int level)
        {
            ES2.Save(level, Identifier(Tag.OpenLevel));
        }

        #endregion Open Level

        #region Coin

        public static int LoadCoin()
        {
            if (ES2.Exists(Identifier(Tag.Coin)))
            {
                return ES2.Load<int>(Identifier(Tag.Coin));
            }
            // A first launch starts with 100 coins; the default is not written back, so it is
            // returned on each load until SaveCoin runs.
            return 100;
        }

        public static void SaveCoin(int coin)
        {
            ES2.Save(coin, Identifier(Tag.Coin));
        }

        #endregion Coin

        #region Booster

        public static int LoadSingleBooster()
        {
            if (ES2.Exists(Identifier(Tag.SingleBooster)))
            {
                return ES2.Load<int>(Identifier(Tag.SingleBooster));
            }
            // Each of the three booster counts falls back to 3 on its own, whatever the other two
            // hold.
            return 3;
        }

        public static void SaveSingleBooster(int booster)
        {
            ES2.Save(booster, Identifier(Tag.SingleBooster));
        }

        public static int LoadHorizontalBooster()
        {
            if (ES2.Exists(Identifier(Tag.HorizontalBooster)))
            {
                return ES2.Load<int>(Identifier(Tag.HorizontalBooster));
            }
            return 3;
        }

        public static void SaveHorizontalBooster(int booster)
        {
            ES2.Save(booster, Identifier(Tag.HorizontalBooster));
        }

        public static int LoadVerticalBooster()
        {
            if (ES2.Exists(Identifier(Tag.VerticalBooster)))
            {
                return ES2.Load<int>(Identifier(Tag.VerticalBooster));
            }
            return 3;
        }

        public static void SaveVerticalBooster(int booster)
        {
            ES2.Save(booster, Identifier(Tag.VerticalBooster));
        }

        #endregion Booster

        #region ShowAd

        public static int LoadShowAd()
        {
            if (ES2.Exists(Identifier(Tag.ShowAd)))
            {
                return ES2.Load<int>(Identifier(Tag.ShowAd));
            }
            return 1;
        }

        public static void SaveShowAd(int show)
        {
            ES2.Save(show, Identifier(Tag.ShowAd));
        }

        #endregion ShowAd

        #region SessionID

        public static string LoadSessionId()
        {
            if (ES2.Exists(Identifier(Tag.SessionID)))
            {
                return ES2.Load<string>(Identifier(Tag.SessionID));
            }
            // Callers get an empty string when no session id has been saved yet.
            return string.Empty;
        }

        public static void SaveSessionID(string sessionID)
        {
            ES2.Save(sessionID, Identifier(Tag.SessionID));
        }

        #endregion SessionID

        #region Level

        public static int LoadLevelStar(int level)
        {
            if (ES2.Exists(Identifier(Tag.Star, level)))
            {
                return ES2.Load<int>(Identifier(Tag.Star, level));
            }
            return 0;
        }

        public static int LoadLevelScore(int level)
        {
            if (ES2.Exists(Identifier(Tag.Score, level)))
            {
                return ES2.Load<int>(Identifier(Tag.Score, level));
            }
            return 0;
        }

        /// <summary>
        /// Writes star and score for one level under two separate keys, overwriting the stored
        /// values with no comparison against earlier results.
        /// </summary>
        public static void SaveLevel(int level, int star, int score)
        {
            ES2.Save(star, Identifier(Tag.Star, level));
            ES2.Save(score, Identifier(Tag.Score, level));
        }

        #endregion Level

        #region Identifier

        /// <summary>
        /// Maps a tag to its ES2 key; level is read only for Star and Score, so other tags ignore
        /// it. For example, Tag.Score with level 12 yields data.txt?tag=level_12_score.
        /// </summary>
        private static string Identifier(Tag tag, int level = 0)
        {
            switch (tag)
            {
                case Tag.Star:
                    return mDataFile + "?tag=level_" + level + "_star";
                case Tag.Score:
                    return mDataFile + "?tag=level_" + level + "_score";
                case Tag.OpenLevel:
                    return mDataFile + "?tag=open_level";
                case Tag.SessionID:
                    return mDataFile + "?tag=session_id";
                case Tag.Coin:
                    return mDataFile + "?tag=coin";
                case Tag.SingleBooster:
                    return mDataFile + "?tag=single_booster";
                case Tag.HorizontalBooster:
                    return mDataFile + "?tag=horizontal_booster";
                case Tag.VerticalBooster:
                    return mDataFile + "?tag=vertical_booster";
                case Tag.ShowAd:
                    return mDataFile + "?tag=show_ad";
                default:
                    return string.Empty;
            }
        }

        #endregion Identifier
    }
}
