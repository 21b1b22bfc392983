/*
 * Holds one friend's Facebook name, id and profile texture, the highest opened level and per-level
 * stats. Its private fields are Unity-serialized, and the properties simply expose them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rainbow
{
    [Serializable]
    public class Friend
    {
        [SerializeField]
        string mFacebookName;
        [SerializeField]
        string mFacebookId;
        [SerializeField]
        int mOpenLevel;
        [SerializeField]
        Texture2D mFacebookProfilePicture;
        [SerializeField]
        List<LevelStats> mLevelStats = new List<LevelStats>();

        public string FacebookName { get { return mFacebookName; } set { mFacebookName = value; } }
        public string FacebookId { get { return mFacebookId; } set { mFacebookId = value; } }
        public int OpenLevel { get { return mOpenLevel; } set { mOpenLevel = value; } }
        public Texture2D FacebookProfilePicture { get { return mFacebookProfilePicture; } set { mFacebookProfilePicture = value; } }
        /// <summary>
        /// The list has no setter, so its instance stays fixed and callers add or clear entries on
        /// it directly.
        /// </summary>
        public List<LevelStats> LevelStats { get { return mLevelStats; } }


    }
}
