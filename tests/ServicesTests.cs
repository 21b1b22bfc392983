/*
 * Checks the side services from the player's view: interstitial ads, analytics events, the rate
 * popup and the sound and music switches. Tests act through clicks and then read the captured log
 * with Logged and CountLogged, the audio sources by name, or PlayerPrefs. Win is the shared step
 * that plays a level to its Win popup and back to the map, so a test can count what happens around
 * each win.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Rating, analytics, interstitial ads, sound and music.</summary>
    public class ServicesTests : AppTest
    {
        const string Settings = "Canvas/Menu Bar/Setting Panel/";

        /// <summary>From the map: plays a level to its Win popup, then closes it back to the map.</summary>
        void Win(int level)
        {
            PlayLevel(level);
            PlayToTheEnd();
            Wait(1.5f);
            // The popup's label names the level, confirming the right level was won before
            // closing.
            Assert.True(Has("Game UI/Win Popup/Level: Level " + level));
            Do("click Game UI/Win Popup/Close");
            Wait(1.5f);
        }

        [Fact]
        public void Ads_ShowBeforeTheWinPopup_PastTheRemoteLevel_AndNotAgainWithinMinutes()
        {
            ToMap();
            Win(1);
            // With the default remote settings, winning level 1 shows no ad.
            Assert.Equal(0, CountLogged("Ad: interstitial shown"));
            // The remote settings server lowers the level; the minutes keep their default.
            Relaunch(() => File.WriteAllText(Path.Combine(Host.SocialPath, "remote.json"), @"{""ShowAdLevel"": 0}"));
            // After the relaunch with ShowAdLevel 0, the first win shows one ad.
            Win(1);
            Assert.Equal(1, CountLogged("Ad: interstitial shown"));
            Win(1);
            // A second win straight after stays at one, as the default minutes since the last ad
            // have not passed.
            Assert.Equal(1, CountLogged("Ad: interstitial shown"));
        }

        [Fact]
        public void Analytics_LogTheFirstRunOnce_EachSceneLoad_AndALeftLevel()
        {
            ToMap();
            Assert.True(Logged("Analytics.CustomEvent First Run {"));
            Assert.True(Logged("[FB] LogAppEvent First Run {"));
            Assert.True(Logged("[Firebase Analytics] First_Run {"));
            Assert.True(Logged("Analytics.CustomEvent Map Scene {Time="));
            Assert.True(Logged("[Firebase Analytics] Map_Scene {}"));

            PlayLevel(1);
            Do("click Game UI/Pause");
            Wait(0.7f);
            Do("click Game UI/Setting Popup/Home");
            Wait(0.5f);
            // Leaving by Home logs a failed Gameover with score 0 and 30 moves left, since no move
            // was made.
            Assert.True(Logged("Analytics.CustomEvent Gameover {Level=1, Success=False, Score=0, Move Left=30"));
            Assert.True(Logged("[FB] LogAppEvent fb_mobile_level_achieved {Level=1"));

            Relaunch();
            Assert.True(Logged("Analytics.CustomEvent Map Scene {Time="));
            // The relaunch logs the map scene again but not First Run.
            Assert.False(Logged("Analytics.CustomEvent First Run"));
        }

        [Fact]
        public void RatePopup_RecordsTheRating_AndOnlyAHighOneOpensTheStore()
        {
            ToMap();
            PlayLevel(1);
            Do("click Game UI/Pause");
            Wait(0.7f);
            // Each pass reopens the rate popup from the pause menu and tries one button, in this
            // order.
            foreach (string button in new[] { "Rate 5", "Rate 2", "Don't Show Again" })
            {
                Do("click Game UI/Setting Popup/Rate");
                Wait(0.7f);
                Do("click Game UI/Rate Popup/" + button);
                Wait(0.7f);
                Assert.False(Has("Game UI/Rate Popup"));
            }
            // Only the 5 rating opened the store link; the 2 rating and Don't Show Again did not.
            Assert.Equal(1, CountLogged("OpenURL market://details?id="));
            Assert.True(Logged("Analytics.CustomEvent Rating {Rate=5, Unlocked Level=0}"));
            Assert.True(Logged("Analytics.CustomEvent Rating {Rate=2, Unlocked Level=0}"));
            // The stored rating is the last one given, 2, and Don't Show Again set the
            // auto-disable flag to 1.
            Assert.Equal(2, PlayerPrefs.GetInt("PrefsRateLocal"));
            Assert.Equal(1, PlayerPrefs.GetInt("PrefsRateAutoDisable"));
        }

        [Fact]
        public void SoundAndMusicOff_SilenceTheGame_AndAreKeptAcrossARestart()
        {
            ToMap();
            Do("click Canvas/Menu Bar/Settings");
            Wait(0.7f);
            Do("click " + Settings + "Sound On");
            Do("click " + Settings + "Music On");
            Assert.True(Has(Settings + "Sound Off") && Has(Settings + "Music Off"));
            Assert.True(Source("Effects").mute);
            Assert.True(Source("Music").mute);
            // Turning music off stops the track, not only mutes it.
            Assert.False(Source("Music").isPlaying);

            Relaunch();
            Assert.False(Source("Music").isPlaying);
            // The one-shot count taken before opening the settings shows that, with sound off,
            // opening the panel adds no sound.
            int sounds = Source("Effects").oneShots.Count;
            Do("click Canvas/Menu Bar/Settings");
            Wait(0.7f);
            Assert.Equal(sounds, Source("Effects").oneShots.Count);
            Assert.True(Has(Settings + "Sound Off") && Has(Settings + "Music Off"));

            Do("click " + Settings + "Music Off");
            Assert.True(Source("Music").isPlaying && !Source("Music").mute);
            // Turning music back on restarts the map's track unmuted.
            Assert.Equal("mapBg", Source("Music").clip.name);
        }
    }
}
