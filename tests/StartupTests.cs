/*
 * Checks the start-up path from the splash and loading scenes through the load chain to the main
 * menu, and the menu's Play and login buttons. TextsUntil samples one text every sixtieth of a
 * second until a scene is reached, so a test can see each status the chain shows and for how long.
 * Status is read both as shown text and from the load manager.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>The start-up scenes and the main menu.</summary>
    public class StartupTests : AppTest
    {
        /// <summary>Frame by frame until the scene is reached: the text shown at path on each frame.</summary>
        List<string> TextsUntil(string scene, string path)
        {
            List<string> frames = new List<string>();
            // 600 samples at one sixtieth of a second bound the wait at about ten seconds; the
            // loop stops on the first frame the scene is shown.
            for (int i = 0; i < 600 && !Show().StartsWith("scene: " + scene + "\n"); i++)
            {
                frames.Add(Text(path));
                // No frame may show the connecting popup while the chain runs on its own.
                Assert.DoesNotContain("Connecting Facebook Popup", Show());
                Wait(1 / 60f);
            }
            // On timeout the message lists each distinct text seen, in first-seen order, to show
            // where the chain stopped.
            Assert.True(Show().StartsWith("scene: " + scene + "\n"), string.Join(" | ", frames.Distinct()));
            return frames;
        }

        [Fact]
        public void LoadScene_WithoutLogin_MovesOnToTheMenuAtOnce()
        {
            Start();
            Wait(0.1f);
            // After 0.1 s the main scene is already up, as the chain does not wait without a
            // session.
            Assert.StartsWith("scene: Main Scene\n", Show());
            Assert.True(Has("Canvas/Login With Facebook"));
        }

        [Fact]
        public void LoadScene_WhenLoggedIn_ShowsEachStepInWords_UntilTheChainEnds()
        {
            Graph(session: true);
            Start();
            List<string> frames = TextsUntil("Main Scene", "Canvas/Status");
            List<string> seen = frames.Distinct().ToList();
            // Distinct keeps first-seen order, so items 1 to 3 are the statuses after whichever
            // text showed first.
            Assert.Equal(new[] { "None", "Facebook Is Logged In", "Load Facebook Info Complete" }, seen.GetRange(1, 3));
            // At 60 samples a second the two-second wait gives about 120 Complete frames, hence
            // the range 115 to 125.
            Assert.Equal("Complete", seen[seen.Count - 1]);
            // Complete shows for the 2 s the chain waits before it lets the scene go.
            Assert.InRange(frames.Count(t => t == "Complete"), 115, 125);
            Wait(0.1f);
            Assert.False(Has("Canvas/Login With Facebook"));
        }

        [Fact]
        public void Splash_GoesThroughTheLoadingSceneToTheMenu()
        {
            Start("Splash Scene");
            Wait(0.15f);
            // The splash hands off to the loading scene within 0.15 s, and that to the main scene
            // 0.3 s later.
            Assert.StartsWith("scene: Loading Scene\n", Show());
            Wait(0.3f);
            Assert.StartsWith("scene: Main Scene\n", Show());
            Assert.True(Logged("Analytics.CustomEvent Main Scene {Time="));
            // The loader, kept across the change to log the time, goes once it has.
            Wait(0.2f);
            Assert.False(Has("Loading Scene Manager"));
        }

        [Fact]
        public void Menu_PlayOpensTheMap_WithItsMusic()
        {
            Start();
            Wait(0.5f);
            // The menu plays its own track, which Play swaps for the map's.
            Assert.Equal("menubg", Source("Music").clip.name);
            Do("click Canvas/Play");
            Wait(0.5f);
            Assert.StartsWith("scene: Map Scene\n", Show());
            Assert.True(Has("Canvas/Map/Content/Levels/Level 1"));
            Assert.Equal("mapBg", Source("Music").clip.name);
            Assert.True(Source("Music").isPlaying);
        }

        [Fact]
        public void Menu_Login_SignsInThroughTheChain_AndHidesTheButton()
        {
            Graph(session: false);
            Start();
            Wait(0.5f);
            Do("click Canvas/Login With Facebook");
            // The connecting popup must appear within a second of the click.
            WaitFor("Canvas/Connecting Facebook Popup", 1);
            WaitFor("Canvas/Connect Success Popup/Close", 5);
            Assert.False(Has("Canvas/Login With Facebook"));
            Assert.False(Has("Canvas/Connecting Facebook Popup"));
            Assert.Equal("Ann", Rainbow.GameManager.Instance.FacebookName);
            // The session map now links this device to account 1001.
            Assert.Contains("\"device-1\": \"1001\"", SocialFile("facebook.json").Split("sessions")[1]);
            Do("click Canvas/Connect Success Popup/Close");
            Wait(0.7f);
            Assert.False(Has("Canvas/Connect Success Popup"));
            // After closing, the load manager reports the UI step complete.
            Assert.Equal(Rainbow.LoadStatus.CompleteUiHandle, Rainbow.LoadManager.Instance.Status);
        }

        [Fact]
        public void Menu_LoginWithoutAnAccount_ShowsConnectionFailed_AndStaysLoggedOut()
        {
            // The graph has the account but no sessions section, and the login then fails.
            WriteGraph(@"{""accounts"": {""1001"": {""name"": ""Ann""}}}");
            Start();
            Wait(0.5f);
            Do("click Canvas/Login With Facebook");
            WaitFor("Canvas/Connection Failed Popup/Close", 3);
            Assert.True(Open("Canvas/Connection Failed Popup"));
            Assert.True(Has("Canvas/Login With Facebook"));
            Assert.False(Has("Canvas/Connecting Facebook Popup"));
            Assert.Equal(Rainbow.LoadStatus.FacebookLogInError, Rainbow.LoadManager.Instance.Status);
        }
    }
}
