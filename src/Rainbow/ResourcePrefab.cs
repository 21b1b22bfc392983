/*
 * Central table of the string names the game looks things up by: scene names, object tags, pooled
 * prefab names passed to PoolBoss.Spawn, PlayerPrefs keys and display texts. Several callers
 * repeat these values as literals instead, such as "Setting Popup", "Map Scene" and "Gameplay".
 * Renaming a constant therefore does not change those callers, and both must be kept equal. The
 * const members are compile-time values, while the static string members below are ordinary fields
 * that can be reassigned at run time.
 */
using UnityEngine;

namespace Rainbow
{
    public class ResourcePrefab
    {
        public const string SceneLoad = "Load Scene";
        public const string SceneMain = "Main Scene";
        public const string SceneMap = "Map Scene";
        public const string ScenePlay = "Gameplay";
        public const string SceneLoading = "Loading Scene";

        public const string TagMenuBarGroup = "MenuBarGroup";
        public const string TagMapSceneManager = "MapSceneManager";
        public const string TagHeaderBarGroup = "HeaderBarGroup";
        public const string TagBoard = "Board";

        /// <summary>
        /// These values are the names passed to PoolBoss.Spawn, as the popup code does with the
        /// same literals.
        /// </summary>
        public const string ResourceFirebaseSnapshotUiWarningPopup = "Firebase Snapshot Ui Warning Popup";
        public const string ResrouceConnectingFacebookPopup = "Connecting Facebook Popup";
        public const string ResourceAskRequestUI = "Ask Request UI";
        public const string ResourceSendRequestUI = "Send Request Ui";
        public const string ResourcesAskForLifePopup = "Ask For Life Popup";
        public const string ResourceConnectSuccessPopup = "Connect Success Popup";
        public const string ResourceDisconnectedPopup = "Disconnected Popup";
        public const string ResourceConnectionFailedPopup = "Connection Failed Popup";
        public const string ResourceShopPopup = "Shop Popup";
        public const string ResourceLevelTargetPopup = "Level Target Popup";
        public const string ResourceConnectingStorePopup = "Connecting Store Popup";
        public const string ResourcePurchaseSuccessPopup = "Purchase Success Popup";
        public const string ResourcePurchaseFailedPopup = "Purchase Failed Popup";
        public const string ResourceOutOfMovePopup = "Out Of Move Popup";
        public const string ResourceLosePopup = "Lose Popup";
        public const string ResourceFacebookScoreCompare = "Facebook Score Compare";
        public const string ResourceWinMessagePopup = "Win Message Popup";
        public const string ResourceTargetMessagePopup = "Target Message Popup";
        public const string ResourceWinPopup = "Win Popup";
        public const string ResourceNoMatchesPopup = "No Matches Popup";
        public const string ResourceLoading = "Loading";
        public const string ResourceSingleBoosterPopup = "Single Booster Popup";
        public const string ResourceHorizontalBoosterPopup = "Horizontal Booster Popup";
        public const string ResourceVerticalBoosterPopup = "Vertical Booster Popup";
        public const string ResourceSetingPopup = "Setting Popup";
        public const string ResourceRatePopup = "Rate Popup";
        public const string ResourceRateAutoPopup = "Rate Auto Popup";

        public static string PrefsExitDateTime = "PrefsExitDateTime";
        public static string PrefsLifeCount = "PrefsLifeCount";
        public static string PrefsLifeTimer = "PrefsLifeTimer";
        public static string PrefsLifeUnlimitedStartTime = "PrefsLifeUnlimitedStartTime";
        /// <summary>
        /// SettingPopup stores these two as 1 for on and 0 for off.
        /// </summary>
        public static string PrefsSoundOn = "PrefsSoundOn";
        public static string PrefsMusicOn = "PrefsMusicOn";
        /// <summary>
        /// RatePopup saves the chosen rating here, and writes 1 to PrefsRateAutoDisable when the
        /// player picks don't-show-again.
        /// </summary>
        public static string PrefsRateLocal = "PrefsRateLocal";
        public static string PrefsRateAutoDisable = "PrefsRateAutoDisable";
        public static string PrefsLastAdTime = "PrefsLastAdTime";

        public static string StringFull = "Full";
        /// <summary>
        /// A composite format string: {0} takes the number of lives and {1} the coin price, so 5
        /// and 900 give "Refill", "+5 lives for" and "900 coins" on three lines.
        /// </summary>
        public static string StringRefillMessage = "Refill\n+{0} lives for\n{1} coins";

        public static string StringShowAdMinute = "ShowAdMinute";
        public static string StringShowAdLevel = "ShowAdLevel";

        public static string StringConnectFacebookTime = "ConnectFacebookTime";


    }
}
