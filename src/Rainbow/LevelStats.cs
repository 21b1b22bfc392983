/*
 * Serializable best star count and score for one level, with a name "Level N" fixed at
 * construction; the level number itself is kept only inside that name.
 */
using UnityEngine;

namespace Rainbow
{
    [System.Serializable]
    public class LevelStats
    {
        [SerializeField]
        [HideInInspector]
        private string mName;

        [SerializeField]
        private int     mStar;

        [SerializeField]
        private int     mScore;

        public LevelStats (int star, int score, int level)
        {
            mName   = "Level " + level.ToString();
            mStar   = star;
            mScore  = score;
        }

        /// <summary>
        /// Both values can be set, and GameManager's SetLevel sets them only to higher values.
        /// </summary>
        public int Star
        {
            set { mStar = value; }
            get { return mStar; }
        }

        public int Score
        {
            set { mScore = value; }
            get { return mScore; }
        }

        public string Name
        {
            get { return mName; }
        }
    }
}
