/*
 * Holds the game's shared state as a singleton: progress, coins, boosters, an ad flag, per-level
 * stars and scores, Facebook friend data, lives, sound settings and the level being played. Awake
 * loads progress through PersistentData and the sound and music flags from PlayerPrefs; Start
 * requests an interstitial ad and subscribes to remote settings. Progress moves between the
 * in-memory fields, PersistentData and a Firebase snapshot: GameDataToObject builds the dictionary
 * for upload, and SnapshotToGameManager reads a snapshot back. SetLevel (when something changed),
 * SetCoin and the booster and ad setters issue a new session id and start the FirebaseWrapper save
 * coroutine.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using Firebase.Database;
using Facebook.Unity;
using Rainbow;


namespace Rainbow
{
    public class GameManager : Singleton<GameManager>
    {
		/// <summary>
		/// These keys are shared by the upload dictionary and every snapshot read, so renaming one
		/// stops older database entries from being read under it.
		/// </summary>
		private const string StringSessionId			= "session_id";
		private const string StringOpenLevel            = "open_level";
        private const string StringCoin                 = "coin";
        private const string StringLevelStatistics      = "level_statistics";
        private const string StringLevel                = "level";
        private const string StringStar                 = "star";
        private const string StringScore                = "score";
		private const string StringSingleBooster		= "single_booster";
		private const string StringHorizontalBooster	= "horizontal_booster";
		private const string StringVerticalBooster		= "vertical_booster";
		private const string StringShowAd				= "show_ad";

        [SerializeField]
        private int             mPlayingStar;

        [SerializeField]
        private LevelType       mPlayingLevelType;

        [SerializeField]
        private string          mActiveSceneName;

        [SerializeField]
        private string          mTargetSceneName;

		[Header("Player Info")]		
		[SerializeField]
		private Texture2D 		mFacebookProfilePicture;
		
		[SerializeField]
		private string			mFacebookName;
		
		[SerializeField]
		private string			mFacebookId;

		[Header("Persistent Data")]				
		[SerializeField]
		private string          mSessionId;

        [SerializeField]
        private int             mOpenLevel;

        [SerializeField]
        private int             mCoin;
		
        [SerializeField]
		private int 			mSingleBooster;
		
        [SerializeField]
		private int 			mHorizontalBooster;
		
        [SerializeField]
		private int 			mVerticalBooster;

        /// <summary>
        /// Set from outside through SnapShot; SnapshotToGameManager and DatabaseSessionId read it
        /// directly and need it to be set first.
        /// </summary>
        private DataSnapshot    mSnapshot;

		[Header("Life Manager")]
		[SerializeField]
		private int						mLifeCount;
		
		[SerializeField]
		private float					mLifeTimer;

		[SerializeField]
		private string					mLifeExitDateTime;

		[SerializeField]
		private string					mLifeUnlimitedStartTime;

		[SerializeField]
		private float					mLifeUnlimitedTimeLeft;

		[Header("Sound Music")]
		[SerializeField]
		private bool					mSoundOn;

		[SerializeField]
		private bool					mMusicOn;

		[Header("Ad")]
		[SerializeField]
		private int						mShowAd;

		[Header("Game Data")]
        [SerializeField]
        private int             mPlayingLevel       = 1;

        /// <summary>
        /// Index i holds level i + 1; SetLevel pads with zero entries so there are no gaps.
        /// </summary>
        [SerializeField]
        private List<LevelStats>        mLevelStats     = new List<LevelStats>();

		[Header("Friend Data")]
		[SerializeField]
		private List<Friend>			mMyFriends				= new List<Friend>();

		[Header("Facebook Request")]
		[SerializeField]
		private List<Request>           mMyRequests	    		= new List<Request>();

        [Header("Popup Object")]
        [SerializeField]
        private List<PopupObject>       mPopupObjects           = new List<PopupObject>();

		[Header("Level Type")]
		[SerializeField]
		private List<LevelType> 		mLevelTypes				= new List<LevelType>();

        [Header("Rate")]
        [SerializeField]
        private bool                    mRateAutoPopup = true;

		/// <summary>
		/// These defaults match the fallbacks that HandleRemoteUpdate passes to
		/// RemoteSettings.GetInt: 5, 2 and 10.
		/// </summary>
		[Header("Remote Settings")]
		[SerializeField]
		private int						mShowAdMinute				= 5;

		[SerializeField]
		private int						mShowAdLevel				= 2;
        
        [SerializeField]
        private int                     mConnectFacebookTime        = 10;

        /// <summary>
        /// Protected, so outside code cannot call new; the rest of the game reaches the instance
        /// through Singleton&lt;GameManager&gt;.Instance.
        /// </summary>
        protected GameManager ()
        {
        }
		
		// Public Property
		public int PlayingLevel
		{
			set { mPlayingLevel = value; }
			get { return mPlayingLevel; }
		}
		
		public int PlayingStar
		{
			set { mPlayingStar = value; }
			get { return mPlayingStar; }
		}
		
		public LevelType PlayingLevelType
		{
			set { mPlayingLevelType = value; }
			get { return mPlayingLevelType; }
		}
		
        public string ActiveSceneName
		{
            set { mActiveSceneName = value; }
            get { return mActiveSceneName; }
        }

        public string TargetSceneName
		{
            set { mTargetSceneName = value; }
            get { return mTargetSceneName; }
        }
		
		public Texture2D FacebookProfilePicture
		{
			set { mFacebookProfilePicture = value; }
			get { return mFacebookProfilePicture; }
		}

		public string FacebookName
		{
			set { mFacebookName = value; }
			get { return mFacebookName; }
		}
		
		public string FacebookId
		{
			set { mFacebookId = value; }
			get { return mFacebookId; }
		}
		
		public string SessionID
		{
			get{ return mSessionId; }
		}
		
		public int OpenLevel
		{
			set { mOpenLevel = value; }
			get { return mOpenLevel; }
		}

        public int Coin
        {
            set { mCoin = value; }
            get { return mCoin; }
        }

        public int SingleBooster
		{
			set { mSingleBooster = value; }
			get { return mSingleBooster; }
		}
		
		public int HorizontalBooster
		{
			set { mHorizontalBooster = value; }
			get { return mHorizontalBooster; }
		}
		
		public int VerticalBooster
		{
			set { mVerticalBooster = value; }
			get { return mVerticalBooster; }
		}

        public DataSnapshot SnapShot
        {
            set { mSnapshot = value; }
            get { return mSnapshot; }
        }

        /// <summary>
        /// There is no setter, but the live list is returned, so callers can still change its
        /// contents.
        /// </summary>
        public List<LevelStats> LevelStats
        {
            get { return mLevelStats; }
        }
		
		public List<Friend> MyFriends
		{
			set { mMyFriends = value; }
			get { return mMyFriends; }
		}
		
		public List<Request> MyRequests
		{
			set { mMyRequests = value; }
			get { return mMyRequests; }
		}

        public List<PopupObject> PopupObjects
        {
            set { mPopupObjects = value; }
            get { return mPopupObjects; }
        }
		
		public int LifeCount
		{
			set { mLifeCount = value; }
			get { return mLifeCount; }
		}
		
		public float LifeTimer
		{
			set { mLifeTimer = value; }
			get { return mLifeTimer; }
		}
		
		public string LifeExitDateTime
		{
			set { mLifeExitDateTime = value; }
			get { return mLifeExitDateTime; }
		}
		
		public string LifeUnlimitedStartTime
		{
			set { mLifeUnlimitedStartTime = value; }
			get { return mLifeUnlimitedStartTime; }
		}
		
		public float LifeUnlimitedTimeLeft
		{
			set { mLifeUnlimitedTimeLeft = value; }
			get { return mLifeUnlimitedTimeLeft; }
		}

		public List<LevelType> LevelTypes
		{
			set { mLevelTypes = value; }
			get { return mLevelTypes; }
		}

        public bool SoundOn
        {
            set { mSoundOn = value; }
            get { return mSoundOn; }
        }

		public bool MusicOn
		{
			set { mMusicOn = value; }
			get { return mMusicOn; }
		}

        public bool RateAutoPopup
        {
            set { mRateAutoPopup = value; }
            get { return mRateAutoPopup; }
        }

        public int ShowAd
		{
			set { mShowAd = value; }
			get { return mShowAd; }
		}

		public int ShowAdMinute
		{
			set { mShowAdMinute = value; }
			get { return mShowAdMinute; }
		}

		public int ShowAdLevel
		{
			set { mShowAdLevel = value; }
			get { return mShowAdLevel; }
		}

        public int ConnectFacebookTime
        {
            set { mConnectFacebookTime = value; }
            get { return mConnectFacebookTime; }
        }

        /// <summary>
        /// If a sound or music pref is missing, that setting counts as on; a stored 1 means on, and
        /// any other stored value means off.
        /// </summary>
        void Awake ()
        {
			LoadFromPersistent();
			
			if (!PlayerPrefs.HasKey(ResourcePrefab.PrefsSoundOn))
				Singleton<GameManager>.Instance.SoundOn = true;
			else
			{
				if (PlayerPrefs.GetInt(ResourcePrefab.PrefsSoundOn) == 1)
					Singleton<GameManager>.Instance.SoundOn = true;
				else
					Singleton<GameManager>.Instance.SoundOn = false;
			}

			if (!PlayerPrefs.HasKey(ResourcePrefab.PrefsMusicOn))
				Singleton<GameManager>.Instance.MusicOn = true;
			else
			{
				if (PlayerPrefs.GetInt(ResourcePrefab.PrefsMusicOn) == 1)
					Singleton<GameManager>.Instance.MusicOn = true;
				else
					Singleton<GameManager>.Instance.MusicOn = false;
			}
        }

        void Start ()
        {
            Singleton<AdManager>.Instance.GoogleRequestInterstitial();

            // Remote values apply only once RemoteSettings raises Updated; until then the
            // serialized defaults stay in effect.
            RemoteSettings.Updated += HandleRemoteUpdate;
        }
		
		public void LoadFromPersistent ()
		{
			mSessionId	            = PersistentData.LoadSessionId();
            mOpenLevel              = PersistentData.LoadOpenLevel();
            mCoin                   = PersistentData.LoadCoin();
            mSingleBooster          = PersistentData.LoadSingleBooster();
            mHorizontalBooster	    = PersistentData.LoadHorizontalBooster();
            mVerticalBooster        = PersistentData.LoadVerticalBooster();
            mShowAd                 = PersistentData.LoadShowAd();

            // The list is cleared first so repeat calls don't append. One entry is rebuilt per
            // open level: with mOpenLevel 3, levels 1, 2 and 3 go to indexes 0, 1 and 2. An open
            // level of 0 leaves the list empty.
            mLevelStats.Clear();
		
		    for (int i = 0; i < mOpenLevel; i++)
		    {
                int star = PersistentData.LoadLevelStar(i + 1);
                int score = PersistentData.LoadLevelScore(i + 1);
                var levelStats = new LevelStats(star, score, i + 1);
                mLevelStats.Add(levelStats);
		    }
		}
		
		public void SaveToPersistent ()
		{
			// Any existing data.txt under persistentDataPath is removed before the values are
			// written through PersistentData.
			if (File.Exists(LocalDataFile()))
				File.Delete(LocalDataFile());

            PersistentData.SaveSessionID(mSessionId);
            PersistentData.SaveOpenLevel(mOpenLevel);
            PersistentData.SaveCoin(mCoin);
            PersistentData.SaveSingleBooster(mSingleBooster);
            PersistentData.SaveHorizontalBooster(mHorizontalBooster);
            PersistentData.SaveVerticalBooster(mVerticalBooster);
            PersistentData.SaveShowAd(mShowAd);

		    // Writes levels 1 to Count, matching the 1-based numbers that LoadFromPersistent reads
		    // back.
		    for (int i = 0; i < mLevelStats.Count; i++)
		    {
                PersistentData.SaveLevel(i + 1, mLevelStats[i].Star, mLevelStats[i].Score);
		    }
		}

        /// <summary>
        /// SnapShot must be set first; the database values replace the in-memory ones and are then
        /// written locally, so the database copy wins over the local one.
        /// </summary>
        public void LoadFromDatabase ()
        {
            SnapshotToGameManager();
		    SaveToPersistent();
        }
		
	    /// <summary>
	    /// Every saved change gets a new id, stored locally before the upload coroutine starts;
	    /// StartCoroutine needs this object to be active.
	    /// </summary>
	    public void SetSessionID ()
		{
			mSessionId = GenerateSessionID();
			PersistentData.SaveSessionID(mSessionId);
			
		    StartCoroutine(FirebaseWrapper.SaveToDatabase());
		}

        /// <summary>
        /// Levels are 1-based; level 0, or a level past the stored list, gives 0. With 4 entries,
        /// level 4 reads index 3 and level 5 returns 0.
        /// </summary>
        public int GetLevelStar (int level)
        {
            if (level == 0)
                return 0;

            if (mLevelStats.Count >= level)
                return mLevelStats[level - 1].Star;
            else
                return 0;
        }
        
        /// <summary>
        /// Uses the same lookup rules as GetLevelStar but returns the score.
        /// </summary>
        public int GetLevelScore (int level)
        {
            if (level == 0)
                return 0;

            if (mLevelStats.Count >= level)
                return mLevelStats[level - 1].Score;
            else
                return 0;
        }

        /// <summary>
        /// Records one result for a 1-based level. Raising mOpenLevel, improving the star or score,
        /// or adding a new entry each mark a change, and only a change triggers SetSessionID. A
        /// result no better than the stored one leaves memory, storage and the session id as they
        /// are.
        /// </summary>
        public void SetLevel (int level, int star, int score)
        {
            bool change = false;

            if (level > mOpenLevel)
            {
                mOpenLevel = level;
                PersistentData.SaveOpenLevel(level);
                change = true;
            }

            if (mLevelStats.Count >= level)
            {
                // Stars and score improve independently, and both saves write the best star and
                // score kept.
                if (star > mLevelStats[level - 1].Star)
                {
                    mLevelStats[level - 1].Star = star;
                    PersistentData.SaveLevel(level, mLevelStats[level - 1].Star, mLevelStats[level - 1].Score);
                    change = true;
                }

                if (score > mLevelStats[level - 1].Score)
                {
                    mLevelStats[level - 1].Score = score;
                    PersistentData.SaveLevel(level, mLevelStats[level - 1].Star, mLevelStats[level - 1].Score);
                    change = true;
                }
            }
            else
            {
                // Fills any gap so that index level - 1 holds the level: with 2 entries and level
                // 5, levels 3 and 4 get zero entries and level 5 gets the given values. Only level
                // 5 is written to PersistentData here.
                for (int i = mLevelStats.Count; i < level; i++)
                {
                    if (i == level - 1)
                    {
                        mLevelStats.Add(new LevelStats(star, score, i + 1));
                        PersistentData.SaveLevel(level, star, score);
                    }
                    else
                    {
                        mLevelStats.Add(new LevelStats(0, 0, i + 1));
                    }
                }
                
                change = true;
            }

            if (change)
            {
                SetSessionID();
            }
        }

        /// <summary>
        /// Only PersistentData receives the value here; the in-memory count is changed through the
        /// Coin property.
        /// </summary>
        public void SetCoin (int coin)
        {
            PersistentData.SaveCoin(coin);
            SetSessionID();
        }

        /// <summary>
        /// Like SetCoin, the booster and ad setters write to PersistentData and then refresh the
        /// session id; their fields are changed through the matching properties.
        /// </summary>
        public void SetSingleBooster (int booster)
        {
			PersistentData.SaveSingleBooster(booster);
			SetSessionID();
		}
		
		public void SetHorizontalBooster (int booster)
		{
			PersistentData.SaveHorizontalBooster(booster);
			SetSessionID();
		}
		
		public void SetVerticalBooster (int booster)
		{
			PersistentData.SaveVerticalBooster(booster);
			SetSessionID();
		}

		public void SetShowAd (int show)
		{
			PersistentData.SaveShowAd(show);
			SetSessionID();
		}
		
		/// <summary>
		/// Built from the device identifier, an underscore, then the local DateTime.Now tick count,
		/// so ids from one device differ once the tick count has moved on.
		/// </summary>
		private string GenerateSessionID ()
		{
			return SystemInfo.deviceUniqueIdentifier + "_" + System.DateTime.Now.Ticks;
		}
		
		// Management
		public string LocalDataFile ()
		{
            // The file that SaveToPersistent deletes before saving.
            return Application.persistentDataPath + "/data.txt";
		}

        /// <summary>
        /// Returns an empty dictionary when FacebookId equals string.Empty. Otherwise it returns
        /// the scalar keys plus a level_statistics map: with two entries the map is level_1 and
        /// level_2, each holding star and score.
        /// </summary>
        public Dictionary<string, object> GameDataToObject ()
		{
			Dictionary<string, object> gameData = new Dictionary<string, object>();

		    if (Singleton<GameManager>.Instance.FacebookId != string.Empty)
            {
                gameData[StringSessionId] = mSessionId;
                gameData[StringOpenLevel] = mOpenLevel;
                gameData[StringCoin] = mCoin;
                gameData[StringSingleBooster] = mSingleBooster;
                gameData[StringHorizontalBooster] = mHorizontalBooster;
                gameData[StringVerticalBooster] = mVerticalBooster;

                gameData[StringShowAd] = mShowAd;

                var levelStatsMap = new Dictionary<string, object>();
                for (int i = 0; i < mLevelStats.Count; i++)
                {
                    var levelStats = new Dictionary<string, object>();
                    levelStats[StringStar]        = mLevelStats[i].Star;
                    levelStats[StringScore]       = mLevelStats[i].Score;
                    levelStatsMap[StringLevel + "_" + (i + 1)]        = levelStats;
                }

                gameData[StringLevelStatistics] = levelStatsMap;
            }

            return gameData;
		}
		
		public void SnapshotToGameManager ()
		{            
            // open_level is read first because it sets how many level_N children the loop below
            // expects, starting at level_1.
            mOpenLevel			                     = System.Convert.ToInt32(mSnapshot.Child(StringOpenLevel).Value);
			mSessionId			                     = mSnapshot.Child(StringSessionId).Value.ToString();
            mCoin                                    = System.Convert.ToInt32(mSnapshot.Child(StringCoin).Value);
            mSingleBooster		                     = System.Convert.ToInt32(mSnapshot.Child(StringSingleBooster).Value);
            mHorizontalBooster	                     = System.Convert.ToInt32(mSnapshot.Child(StringHorizontalBooster).Value);
			mVerticalBooster	                     = System.Convert.ToInt32(mSnapshot.Child(StringVerticalBooster).Value);
			mShowAd			                         = System.Convert.ToInt32(mSnapshot.Child(StringShowAd).Value);

            mLevelStats.Clear();
            for (int i = 0; i < mOpenLevel; i++)
            {
                DataSnapshot levelStats             = mSnapshot.Child(StringLevelStatistics).Child(StringLevel + "_" + (i + 1));
                int star                            = System.Convert.ToInt32(levelStats.Child(StringStar).Value);
                int score                           = System.Convert.ToInt32(levelStats.Child(StringScore).Value);
                var stats                                        = new LevelStats(star, score, i + 1);
                mLevelStats.Add(stats);
            }
		}
		
		/// <summary>
		/// Reads session_id from the snapshot without changing any local field.
		/// </summary>
		public string DatabaseSessionId ()
		{
			return mSnapshot.Child(StringSessionId).Value.ToString();
		}
		
		/// <summary>
		/// Updates the first friend whose FacebookId matches and ignores unknown ids. That friend's
		/// stats are rebuilt from level_1 up to its open level, using the same layout as the
		/// player's own data.
		/// </summary>
		public void SnapshotToFriendInfo (string friendId, DataSnapshot snapshot)
		{
			Friend friend = null;
			
			foreach (var currentFriend in mMyFriends)
			{
				if (currentFriend.FacebookId == friendId)
				{
					friend = currentFriend;
					break;
				}
			}
			
			if (friend != null)
			{
			    friend.OpenLevel		                = System.Convert.ToInt32(snapshot.Child(StringOpenLevel).Value);

                friend.LevelStats.Clear();
                for (int i = 0; i < friend.OpenLevel; i++)
                {
                    DataSnapshot levelStats             = snapshot.Child(StringLevelStatistics).Child(StringLevel + "_" + (i + 1));
                    int star                            = System.Convert.ToInt32(levelStats.Child(StringStar).Value);
                    int score                           = System.Convert.ToInt32(levelStats.Child(StringScore).Value);
                    var stats                                        = new LevelStats(star, score, i + 1);
                    friend.LevelStats.Add(stats);
                }
			}
		}

        /// <summary>
        /// Returns the first entry of the given type, or null if none matches.
        /// </summary>
        public PopupObject GetPopupObject (PopupObjectType type)
        {
            foreach (var currentPopup in mPopupObjects)
            {
                if (currentPopup.Type == type)
                    return currentPopup;
            }

            return null;
        }

        public void SetPlayingLevelInfo (int playingLevel, int playingStar, LevelType playingType)
		{
			mPlayingLevel		= playingLevel;
			mPlayingStar		= playingStar;
			mPlayingLevelType	= playingType;
		}
		
		public void ClearPlayingLevelInfo ()
		{
			mPlayingLevel		= 0;
			mPlayingStar		= 0;
			mPlayingLevelType	= LevelType.None;
		}
		
		// Life Management
		public void ReduceLife (int count)
		{
			if (Utility.IsLifeUnlimited())
				return;
			
			mLifeCount = (mLifeCount - count) < 0 ? 0 : (mLifeCount - count);
			if (mLifeTimer == 0.0f)
				mLifeTimer = Utility.LifeRecoveryTime();
			
			mLifeExitDateTime = Utility.Now().ToString();
		}
		
		public void AddLife (int count)
		{
			// Caps lives at 5, so 4 plus 3 gives 5; unlike ReduceLife, it leaves the timer and
			// exit time alone.
			mLifeCount = (mLifeCount + count) > 5 ? 5 : (mLifeCount + count);
		}

		void OnApplicationQuit ()
		{
			SaveLifeInfo();
		}
		
		/// <summary>
		/// Writes the exit time, timer and count to PlayerPrefs and flushes them, except while the
		/// active scene name is "Main Scene", when nothing is written.
		/// </summary>
		public void SaveLifeInfo ()
		{
			if (mActiveSceneName != "Main Scene")
			{
				PlayerPrefs.SetString(ResourcePrefab.PrefsExitDateTime, LifeExitDateTime);
				PlayerPrefs.SetFloat(ResourcePrefab.PrefsLifeTimer, mLifeTimer);
				PlayerPrefs.SetInt(ResourcePrefab.PrefsLifeCount, mLifeCount);
				PlayerPrefs.Save();
			}
		}
		
		/// <summary>
		/// On pause, life info is saved outside Main Scene. On resume, it is reloaded only if a
		/// header bar group is found, falling back to a default DateTime string, timer 0 and 5
		/// lives. The LifeManager's RunTimer is then set to false.
		/// </summary>
		public void OnApplicationPause(bool pauseStatus)
		{
			if (pauseStatus)
			{
				if (mActiveSceneName != "Main Scene")
				{
					SaveLifeInfo();
				}
			}
			else
			{
                if (Utility.FindHeaderBarGroup()) { 
				    LifeExitDateTime = PlayerPrefs.GetString(ResourcePrefab.PrefsExitDateTime, new System.DateTime().ToString());
				    Singleton<GameManager>.Instance.LifeTimer		= PlayerPrefs.GetFloat(ResourcePrefab.PrefsLifeTimer, 0.0f);
				    Singleton<GameManager>.Instance.LifeCount		= PlayerPrefs.GetInt(ResourcePrefab.PrefsLifeCount, 5);
				
				    var lifemanager			= Utility.FindHeaderBarGroup().GetComponent<LifeManager>();
				    lifemanager.RunTimer	= false;
                }
			}
		}
		
		/// <summary>
		/// Returns [friend id, score on the level] pairs for each friend whose open level is at
		/// least the given level; ids are converted with Convert.ToUInt64, so they must be numeric
		/// strings.
		/// </summary>
		public List<ulong[]> FriendOnLevel (int playingLevel)
		{
			var playingLevelScore = new List<ulong[]>();
			
			foreach (var friend in mMyFriends)
			{
				if (friend.OpenLevel >= playingLevel)
					playingLevelScore.Add(new ulong[]{System.Convert.ToUInt64(friend.FacebookId), System.Convert.ToUInt64(friend.LevelStats[playingLevel - 1].Score)});
			}
			
			return playingLevelScore;
		}
		
		/// <summary>
		/// Builds the same pairs, but only for friends whose open level equals the given level.
		/// </summary>
		public List<ulong[]> FriendToLevel (int playingLevel)
		{
			var playingLevelScore = new List<ulong[]>();
			
			foreach (var friend in mMyFriends)
			{
				if (friend.OpenLevel == playingLevel)
					playingLevelScore.Add(new ulong[]{System.Convert.ToUInt64(friend.FacebookId), System.Convert.ToUInt64(friend.LevelStats[playingLevel - 1].Score)});
			}
			
			return playingLevelScore;
		}

        /// <summary>
        /// Returns string.Empty when no friend matches, where FriendProfilePicture returns null
        /// instead.
        /// </summary>
        public string FriendName (string friendId)
        {
            foreach (var friend in mMyFriends)
            {
                if (friend.FacebookId == friendId)
                {
                    return friend.FacebookName;
                }
            }

            return string.Empty;
        }

        public Texture2D FriendProfilePicture (string friendId)
        {
            foreach (var friend in mMyFriends)
            {
                if (friend.FacebookId == friendId)
                {
                    return friend.FacebookProfilePicture;
                }
            }

            return null;
        }
		
		/// <summary>
		/// Loads only once, since a non-empty list returns at once. Non-empty lines of
		/// Resources/Levels/type are matched by prefix in order, so a line starting "Ice Cream"
		/// becomes IceCream. An unknown line is logged and skipped, which moves every later entry
		/// up one index.
		/// </summary>
		public void LoadLevelType ()
		{
			if (mLevelTypes.Count > 0)
				return;
			
			TextAsset typeInfo = Resources.Load ("Levels/type", typeof(TextAsset)) as TextAsset;
			if (typeInfo == null)
			{
				Debug.LogError("Cannot load level type file");
				return;
			}

			string[] levelTypes = typeInfo.text.Split(new string[]{"\n"}, System.StringSplitOptions.RemoveEmptyEntries);

			foreach (var levelType in levelTypes)
			{
				if (levelType.StartsWith("Order"))
					mLevelTypes.Add(LevelType.Order);
				else if (levelType.StartsWith("Chocolate"))
					mLevelTypes.Add(LevelType.Chocolate);
				else if (levelType.StartsWith("Ice Cream"))
					mLevelTypes.Add(LevelType.IceCream);
				else if (levelType.StartsWith("Fighting"))
					mLevelTypes.Add(LevelType.Fighting);
				else
					Debug.LogError("Cannot get level type: " + levelType);
			}
		}

		/// <summary>
		/// Each key that is missing falls back to 5, 2 or 10, the same values as the field
		/// defaults.
		/// </summary>
		private void HandleRemoteUpdate()
		{
			ShowAdMinute            = RemoteSettings.GetInt (ResourcePrefab.StringShowAdMinute, 5);
			ShowAdLevel             = RemoteSettings.GetInt (ResourcePrefab.StringShowAdLevel, 2);
            ConnectFacebookTime     = RemoteSettings.GetInt(ResourcePrefab.StringConnectFacebookTime, 10);
		}
	}
}
