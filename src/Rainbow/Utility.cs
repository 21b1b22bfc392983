/*
 * Static helpers for the game: scene lookups by object name or tag, coroutines that move an object
 * toward a point, and time checks for lives and ads. The life and ad checks read timestamps stored
 * in PlayerPrefs as DateTime text and write their results back into GameManager. The lookups
 * return null when no active object matches.
 */
using System;
using System.Collections;

using UnityEngine;
using UnityEngine.SceneManagement;
using dortatia;

namespace Rainbow
{
    public class Utility
    {
        public static GameObject FindCanvas()
        {
            return GameObject.Find("Canvas");
        }

        public static GameObject FindGameUI()
        {
            return GameObject.Find("Game UI");
        }

        public static GameObject FindBoard()
        {
            return GameObject.FindGameObjectWithTag("Board");
        }

        public static GameObject FindMenuBarGroup()
        {
            return GameObject.FindGameObjectWithTag("MenuBarGroup");
        }

        public static GameObject FindHeaderBarGroup()
        {
            return GameObject.FindGameObjectWithTag("HeaderBarGroup");
        }

        public static GameObject FindMapSceneManager()
        {
            return GameObject.FindGameObjectWithTag("MapSceneManager");
        }

        public static GameObject FindSingleBoosterUI()
        {
            return GameObject.Find("Hammer Booster");
        }

        public static GameObject FindHorizontalBoosterUI()
        {
            return GameObject.Find("Horizontal Booster");
        }

        public static GameObject FindVerticalBoosterUI()
        {
            return GameObject.Find("Vertical Booster");
        }

        /// <summary>
        /// Moves in world space at a fixed speed per second until the position equals end.
        /// MoveTowards never overshoots, so the loop ends on the frame it arrives. With speed 5 and
        /// a 0.02 s frame, each step is 0.1 units.
        /// </summary>
        public static IEnumerator MoveOverSpeed(GameObject objectToMove, Vector3 end, float speed)
        {
            while (objectToMove.transform.position != end)
            {
                objectToMove.transform.position = Vector3.MoveTowards(objectToMove.transform.position, end, speed * Time.deltaTime);
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Interpolates over a fixed time from the start position captured here: with seconds 2, an
        /// elapsed time of 1 places the object at the midpoint. The Lerp fraction stays below 1
        /// inside the loop, so the last line snaps the object to end. If seconds is zero or less,
        /// the loop never runs and the object jumps straight to end.
        /// </summary>
        public static IEnumerator MoveOverSeconds(GameObject objectToMove, Vector3 end, float seconds)
        {
            float elapsedTime = 0;
            Vector3 startingPos = objectToMove.transform.position;

            while (elapsedTime < seconds)
            {
                objectToMove.transform.position = Vector3.Lerp(startingPos, end, (elapsedTime / seconds));
                elapsedTime += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            objectToMove.transform.position = end;
        }

        /// <summary>
        /// Same as MoveOverSpeed but on localPosition, for UI objects under a parent.
        /// </summary>
        public static IEnumerator MoveOverSpeedForUi(GameObject objectToMove, Vector3 end, float speed)
        {
            while (objectToMove.transform.localPosition != end)
            {
                objectToMove.transform.localPosition = Vector3.MoveTowards(objectToMove.transform.localPosition, end, speed * Time.deltaTime);
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Local-space counterpart of MoveOverSeconds.
        /// </summary>
        public static IEnumerator MoveOverSecondsForUi(GameObject objectToMove, Vector3 end, float seconds)
        {
            float elapsedTime = 0;
            Vector3 startingPos = objectToMove.transform.localPosition;

            while (elapsedTime < seconds)
            {
                objectToMove.transform.localPosition = Vector3.Lerp(startingPos, end, (elapsedTime / seconds));
                elapsedTime += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            objectToMove.transform.localPosition = end;
        }

        /// <summary>
        /// Thirty minutes expressed in seconds, 1800.
        /// </summary>
        public static float LifeRecoveryTime()
        {
            return 30 * 60;
        }

        public static DateTime Now()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// Returns true while no more than two hours have passed since the stored unlimited-life
        /// start, and sets LifeUnlimitedTimeLeft to the seconds that remain, or to zero once the
        /// period is over.
        /// </summary>
        public static bool IsLifeUnlimited()
        {
            float lifeUnlimitedTotalTime = 2 * 60 * 60;   // 2 hours

            if (!PlayerPrefs.HasKey(ResourcePrefab.PrefsLifeUnlimitedStartTime))
            {
                // When no key exists yet, the default DateTime (year 1) is saved as the start, so
                // the elapsed time is far above two hours and the check returns false.
                PlayerPrefs.SetString(ResourcePrefab.PrefsLifeUnlimitedStartTime, new DateTime().ToString());
                PlayerPrefs.Save();
            }

            // GameManager's copy is loaded from PlayerPrefs only when it is empty; a value already
            // set, for example by a purchase, is used as is.
            if (Singleton<GameManager>.Instance.LifeUnlimitedStartTime == null || Singleton<GameManager>.Instance.LifeUnlimitedStartTime == string.Empty)
            {
                Singleton<GameManager>.Instance.LifeUnlimitedStartTime = PlayerPrefs.GetString(ResourcePrefab.PrefsLifeUnlimitedStartTime, new DateTime().ToString());
            }

            DateTime unlimitedStartTime = DateTime.Parse(Singleton<GameManager>.Instance.LifeUnlimitedStartTime);
            double elapsedTime = Utility.Now().Subtract(unlimitedStartTime).TotalSeconds;

            if(elapsedTime > lifeUnlimitedTotalTime)
            {
                Singleton<GameManager>.Instance.LifeUnlimitedTimeLeft = 0;
                return false;
            }

            // Example: 30 minutes after the start, elapsed is 1800, so 7200 − 1800 = 5400 seconds
            // remain.
            Singleton<GameManager>.Instance.LifeUnlimitedTimeLeft = lifeUnlimitedTotalTime - (float)elapsedTime;
            return true;
        }

        public static void SaveLastAdTime()
        {
            PlayerPrefs.SetString(ResourcePrefab.PrefsLastAdTime, Now().ToString());
            PlayerPrefs.Save();
        }

        /// <summary>
        /// All three conditions have to hold: ShowAd above zero, more than ShowAdMinute minutes
        /// since the saved last-ad time (ShowAdMinute 3 needs over 180 seconds), and PlayingLevel
        /// above ShowAdLevel. With no saved time, the default DateTime is used, so the time test
        /// passes.
        /// </summary>
        public static bool CanShowAd()
        {
            DateTime lastAdTime = DateTime.Parse(PlayerPrefs.GetString(ResourcePrefab.PrefsLastAdTime, new DateTime().ToString()));
            double elapsedTime = Now().Subtract(lastAdTime).TotalSeconds;

            if (Singleton<GameManager>.Instance.ShowAd > 0)
            {
                if (elapsedTime > Singleton<GameManager>.Instance.ShowAdMinute * 60)
                {
                    if (Singleton<GameManager>.Instance.PlayingLevel > Singleton<GameManager>.Instance.ShowAdLevel)
                    {
                        return true;
                    }
                    return false;
                }
                return false;
            }
            return false;
        }
    }
}
