/*
 * Sends game analytics events to Unity Analytics, the Facebook SDK and Firebase, and sets
 * frame-rate and quality settings at startup. Awake activates the Facebook app, initializing the
 * SDK first if needed. It then logs a one-time first-run event with screen and GPU details and
 * enables Firebase collection. OnApplicationPause repeats the Facebook activation on resume. The
 * public log methods build a parameter dictionary and pass it to logEvent, which forwards the same
 * name and parameters to all three backends, each in its own try block.
 */
using Facebook.Unity;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Networking;

namespace dortatia
{
	public class AnalyticsManager : Singleton<AnalyticsManager>
	{
		protected void Awake ()
		{
			base.Awake ();
			// Init is asynchronous, so ActivateApp is deferred to its callback when the SDK is not
			// ready yet; exceptions from the SDK are caught so the rest of Awake still runs.
			try {
				if (FB.IsInitialized) {
					FB.ActivateApp ();
				} else {					
					FB.Init (delegate () {
						FB.ActivateApp ();
					});						
				}
			} catch (System.Exception e) {
			}
			// The flag is written before logging, so the first-run event is sent once per stored
			// preferences even if logging fails; clearing PlayerPrefs sends it again.
			int firstRun = PlayerPrefs.GetInt ("WM.FirstRun", 0);
			if (firstRun == 0) {
				PlayerPrefs.SetInt ("WM.FirstRun", 1);
				logFirstRun ();	
			}		
			try {
				Firebase.Analytics.FirebaseAnalytics.SetAnalyticsCollectionEnabled (true);
			} catch (System.Exception e) {
			}
			Application.targetFrameRate = 60;
			// With vSyncCount at 0, Unity uses targetFrameRate to cap rendering at 60 fps instead
			// of syncing to the display refresh.
			QualitySettings.vSyncCount = 0;
			QualitySettings.antiAliasing = 0;
		}

		// Use this for initialization
		void Start ()
		{
		}

		private void OnApplicationPause (bool pause)
		{
			try {
				// Only the resume transition (pause false) reports an app activation.
				if (!pause) {
					if (FB.IsInitialized) {
						FB.ActivateApp ();
					} else {					
						FB.Init (delegate () {
							FB.ActivateApp ();
						});						
					}
				}
			} catch (System.Exception e) {
			}
		}

		/// <summary>
		/// Reduces width:height by dividing out common factors from the listed primes, stopping
		/// once width is not larger than the current prime. Example 1920x1080: dividing by 2 gives
		/// 240x135, by 3 gives 80x45, by 5 gives 16x9, and 16 is not above 17, so the result is
		/// "16:9".
		/// </summary>
		private string getDisplayAspectRatio (int width, int height)
		{
			int [] primeNumbers = {2, 3, 5, 7, 11, 13, 17, 19, 23, 31, 37, 41, 43, 47, 53, 59};
			int index = 0;
			while (index < primeNumbers.Length && width > primeNumbers [index]) {
				if (width % primeNumbers [index] == 0 && height % primeNumbers [index] == 0) {
					width /= primeNumbers [index];
					height /= primeNumbers [index];
				} else {
					++index;
				}
			}
			return string.Empty + width + ":" + height;
		}

		public void logFirstRun ()
		{
			int w = Screen.width;
			int h = Screen.height;
			// Orders the pair with the larger side first, so a portrait 1080x1920 screen is
			// reported as "1920 x 1080" with ratio 16:9.
			if (w < h) {
				int temp = w;
				w = h;
				h = temp;
			}

			Dictionary<string, object> logParams = new Dictionary<string, object> {
				{ "Display Resolution", "" + w + " x " + h },
				{ "Display Aspect Ratio", "" + getDisplayAspectRatio (w, h) },
				{ "System Memory Size", SystemInfo.systemMemorySize },
				{ "GPU", SystemInfo.graphicsDeviceName },
				{ "Max Texture Size", SystemInfo.maxTextureSize },
				{ "Texture Format ETC2", SystemInfo.SupportsTextureFormat (TextureFormat.ETC2_RGBA8)},
				{ "Texture Format ASTC", SystemInfo.SupportsTextureFormat (TextureFormat.ASTC_RGBA_4x4)},			
				{ "Texture Format DXT5", SystemInfo.SupportsTextureFormat (TextureFormat.DXT5Crunched)},
				{ "Texture Format PVRTC", SystemInfo.SupportsTextureFormat (TextureFormat.PVRTC_RGBA4)},
				{ "Time To Start", Time.realtimeSinceStartup},
			};
			logEvent ("First Run", logParams);
		}

		public void debugParam(Dictionary<string, object> logParams) {
			foreach (KeyValuePair<string,object> pair in logParams) {
				
			}
		}

		public void logSceneLoadingTime (string sceneName, float time) {
			Dictionary<string, object> logParams = new Dictionary<string, object> {
				{ "Time", time},
			};
			string eventName = sceneName;
			// A name such as "Main" is logged as "Main Scene", while "GameScene" is kept as is.
			if (!eventName.Contains ("Scene")) {
				eventName += " Scene";
			}
			logEvent (eventName, logParams);
		}

        public void logGameover(Dictionary<string, object> logParams)
        {
            logEvent("Gameover", logParams);
            try
            {
                // The same parameters also go out under the Facebook standard level-achieved event
                // name.
                FB.LogAppEvent("fb_mobile_level_achieved", null, logParams);
            }
            catch (System.Exception e)
            {
            }
        }

        public void logRate(int rate)
        {
            // Level and coin values are read from the Rainbow GameManager at call time.
            Dictionary<string, object> logParams = new Dictionary<string, object> {
                { "Rate", rate},
				{ "Unlocked Level", Rainbow.Singleton<Rainbow.GameManager>.Instance.OpenLevel},
			};
            logEvent("Rating", logParams);
        }

        public void logAskForLife(string action)
        {
            Dictionary<string, object> logParams = new Dictionary<string, object> {
				{ "Action", action },
				{ "Coin", Rainbow.Singleton<Rainbow.GameManager>.Instance.Coin},
				{ "Unlocked Level", Rainbow.Singleton<Rainbow.GameManager>.Instance.OpenLevel},
			};
            logEvent("Ask For Life", logParams);
        }

        /// <summary>
        /// Each backend has its own try block, so a failure in one still lets the others receive
        /// the event; only a Firebase failure is logged.
        /// </summary>
        public void logEvent(string eventName, Dictionary<string, object> logParams)
        {
			try {
				Analytics.CustomEvent (eventName, logParams);
				Analytics.FlushEvents();
			} catch (System.Exception e) {
			}
            try
            {
                FB.LogAppEvent(eventName, null, logParams);
            }
            catch (System.Exception e)
            {
            }
            try
            {
                // Firebase gets a converted copy: spaces in keys and the event name become
                // underscores, strings, ints and doubles pass through, and bools become "True" or
                // "False". Values of any other type are left out of the Firebase event, such as
                // the float times from logFirstRun and logSceneLoadingTime.
                List<Firebase.Analytics.Parameter> fbLogParams = new List<Firebase.Analytics.Parameter>();
                foreach (KeyValuePair<string, object> logParam in logParams)
                {
                    // A null value makes GetType throw, which lands in the catch below and skips
                    // the whole Firebase event.
                    if (logParam.Value.GetType() == typeof(string))
                    {
                        fbLogParams.Add(new Firebase.Analytics.Parameter(logParam.Key.Replace(' ', '_'), (string)logParam.Value));
                    }
                    else if (logParam.Value.GetType() == typeof(bool))
                    {
                        if ((bool)logParam.Value)
                        {
                            fbLogParams.Add(new Firebase.Analytics.Parameter(logParam.Key.Replace(' ', '_'), "True"));
                        }
                        else
                        {
                            fbLogParams.Add(new Firebase.Analytics.Parameter(logParam.Key.Replace(' ', '_'), "False"));
                        }
                    }
                    else if (logParam.Value.GetType() == typeof(int))
                    {
                        fbLogParams.Add(new Firebase.Analytics.Parameter(logParam.Key.Replace(' ', '_'), (int)logParam.Value));
                    }
                    else if (logParam.Value.GetType() == typeof(double))
                    {
                        fbLogParams.Add(new Firebase.Analytics.Parameter(logParam.Key.Replace(' ', '_'), (double)logParam.Value));
                    }
                }
                Firebase.Analytics.FirebaseAnalytics.LogEvent(eventName.Replace(' ', '_'), fbLogParams.ToArray());
            }
            catch (System.Exception e)
            {
				Debug.LogError ("WM: " + e);
            }
        }

    }
}
