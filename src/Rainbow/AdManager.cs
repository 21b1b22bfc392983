using UnityEngine;

namespace Rainbow
{
    /// <summary>
    /// Interstitial ads. The ad network itself is not part of this build: loading and showing an ad
    /// is a log line (a plain stand-in). Only a loaded ad is shown; showing one records the time
    /// that Utility.CanShowAd waits on and loads the next.
    /// </summary>
    public class AdManager : Singleton<AdManager>
    {
        private bool mInterstitialLoaded;

        protected AdManager()
        {
        }

        public void GoogleRequestInterstitial()
        {
            Debug.Log("Ad: interstitial loaded");
            mInterstitialLoaded = true;
        }

        public void GoogleShowInterstitial()
        {
            if (!mInterstitialLoaded)
            {
                return;
            }

            Debug.Log("Ad: interstitial shown");
            mInterstitialLoaded = false;
            Utility.SaveLastAdTime();
            GoogleRequestInterstitial();
        }
    }
}
