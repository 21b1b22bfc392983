/*
 * Drives the game through its UI to check that level progress, coins and lives survive a relaunch
 * and move between the device store and the cloud file. Each test seeds state through the shared
 * base helpers, reaches the map, clicks by path, then checks the screen, the ES2 store and the
 * cloud JSON read back by CloudValue. The Cloud constant is a snapshot for account 1001 that tests
 * write before start. DifferingCopies pairs it with an unlike device copy, so signing in has to
 * ask which copy to keep.
 */
using System.Text.Json;
using Xunit;

namespace Tests
{
    /// <summary>Progress kept on the device and in the cloud.</summary>
    public class ProgressTests : AppTest
    {
        const string Levels = "Canvas/Map/Content/Levels/Level ";

        /// <summary>A value of the cloud copy, by its path, e.g. "1001.level_statistics.level_1.star".</summary>
        string CloudValue(string path)
        {
            // The cloud file is parsed anew on each call, so a value the game wrote just before is
            // seen; the using disposes the parsed document once the string is taken.
            using (JsonDocument doc = JsonDocument.Parse(SocialFile("firebase.json")))
            {
                JsonElement e = doc.RootElement;
                // Each dotted segment steps one property deeper, so "1001.coin" walks root, then
                // 1001, then coin; a missing segment makes GetProperty throw and fails the test.
                foreach (string name in path.Split('.')) e = e.GetProperty(name);
                // ToString gives a number's raw text, so 75 comes back as "75" for the string
                // asserts.
                return e.ToString();
            }
        }

        /// <summary>
        /// Cloud snapshot with open_level 3 and level_1 and level_2 statistics; after taking it the
        /// map shows level 4 open and level 5 disabled.
        /// </summary>
        const string Cloud = @"{""1001"": {""session_id"": ""cloud-1"", ""open_level"": 3, ""coin"": 555, ""single_booster"": 1,
            ""horizontal_booster"": 2, ""vertical_booster"": 3, ""show_ad"": 1,
            ""level_statistics"": {""level_1"": {""star"": 1, ""score"": 600}, ""level_2"": {""star"": 2, ""score"": 2100}}}}";

        [Fact]
        public void AWonLevel_CoinsAndASpentLife_AreKeptAcrossARestart()
        {
            Progress(2, 3, 3);
            ToMap();
            PlayLevel(3);
            PlayToTheEnd();
            Wait(1.5f);
            Do("click Game UI/Win Popup/Close");
            Wait(1.5f);
            Assert.True(Has(Levels + "4"));
            // The win leaves lives at five; a life is only spent by the level left through the
            // pause menu below.
            Assert.Equal("5", Text("Canvas/Header Bar/Lives"));
            PlayLevel(1);
            Do("click Game UI/Pause");
            Wait(0.7f);
            Do("click Game UI/Setting Popup/Home");
            Wait(0.5f);

            Relaunch();
            Assert.True(Has(Levels + "4") && Has(Levels + "5 [disabled]"));
            Assert.True(Has(Levels + "3/Star1") || Has(Levels + "3/Star2") || Has(Levels + "3/Star3"));
            Assert.Equal("110", Text("Canvas/Header Bar/Coins"));
            // Leaving level 1 through Home spent one life and the relaunch keeps it, so five
            // becomes four.
            Assert.Equal("4", Text("Canvas/Header Bar/Lives"));
        }

        [Fact]
        public void SignedIn_ALocalChange_IsSavedToTheCloudUnderTheFacebookId()
        {
            Graph(session: true);
            Lives(3, 1000, 0);
            ToMapSignedIn();
            // The empty cloud file shows that signing in alone uploads nothing; only the purchase
            // below writes it.
            Assert.Equal("", SocialFile("firebase.json"));
            Do("click Canvas/Header Bar/Ask For Life");
            Wait(0.7f);
            Do("click Canvas/Ask For Life Popup/Buy Life");
            Wait(1);
            Assert.Equal("75", CloudValue("1001.coin"));
            // The cloud copy must carry the device's own session id, read back from the ES2 store.
            Assert.Equal(ES2.Load<string>("data.txt?tag=session_id"), CloudValue("1001.session_id"));
        }

        [Fact]
        public void SignedInOnAFreshInstall_TheCloudCopyIsTaken()
        {
            Graph(session: true);
            // More coins than a 16-bit number holds.
            WriteCloud(Cloud.Replace("\"coin\": 555", "\"coin\": 40000"));
            ToMapSignedIn();
            Assert.Equal("40000", Text("Canvas/Header Bar/Coins"));
            Assert.True(Has(Levels + "4") && Has(Levels + "5 [disabled]"));
            Assert.True(Has(Levels + "2/Star2"));
            // The device store keeps the full value, not just the header text.
            Assert.Equal(40000, ES2.Load<int>("data.txt?tag=coin"));
        }

        void DifferingCopies()
        {
            WriteCloud(Cloud);
            Progress(1, 1);
            // A lower coin count and another session id make the device copy differ from Cloud in
            // both fields the theory checks.
            ES2.Save(50, "data.txt?tag=coin");
            ES2.Save("local-1", "data.txt?tag=session_id");
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CloudAndDeviceDiffer_ThePlayerChoosesWhichCopyToKeep(bool cloud)
        {
            // Starting signed out lets the login from the settings panel set off the comparison.
            Graph(session: false);
            DifferingCopies();
            ToMap();
            Do("click Canvas/Menu Bar/Settings");
            Do("click Canvas/Menu Bar/Setting Panel/Login");
            WaitFor("Canvas/Firebase Snapshot Ui Warning Popup/Load From Cloud");
            Assert.Equal(Rainbow.LoadStatus.ShowFirebaseSnapshotUiWarning, Rainbow.LoadManager.Instance.Status);
            Wait(2);
            // Two seconds with no success popup show the chain waits for the choice.
            Assert.False(Has("Canvas/Connect Success Popup"));

            Do("click Canvas/Firebase Snapshot Ui Warning Popup/Load From " + (cloud ? "Cloud" : "Local"));
            WaitFor("Canvas/Connect Success Popup/Close");
            Assert.False(Has("Canvas/Firebase Snapshot Ui Warning Popup"));
            Assert.Equal(cloud ? "555" : "50", Text("Canvas/Header Bar/Coins"));
            Assert.True(Has(Levels + (cloud ? "4" : "2")) && Has(Levels + (cloud ? "5" : "3") + " [disabled]"));
            Assert.Equal(cloud ? 555 : 50, ES2.Load<int>("data.txt?tag=coin"));
            // Whichever copy is kept is then written to the cloud, session id included, so both
            // stores agree.
            Assert.Equal(cloud ? "555" : "50", CloudValue("1001.coin"));
            Assert.Equal(cloud ? "cloud-1" : "local-1", CloudValue("1001.session_id"));
        }

        [Fact]
        public void StartingSignedIn_WithDifferingCopies_GoesOnToTheMenuOnceTheChoiceIsMade()
        {
            Graph(session: true);
            DifferingCopies();
            // Start rather than ToMap, since here the choice must come up during the start-up
            // chain.
            Start();
            WaitFor("Canvas/Firebase Snapshot Ui Warning Popup/Load From Cloud");
            Assert.Equal("Show Firebase Snapshot Ui Warning", Text("Canvas/Status"));
            Do("click Canvas/Firebase Snapshot Ui Warning Popup/Load From Cloud");
            // Reaching the menu's Play button within five seconds shows the chain went on after
            // the choice.
            WaitFor("Canvas/Play", 5);
        }
    }
}
