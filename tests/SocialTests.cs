/*
 * Checks the signed-in social features: friends' scores in the level target popup, life requests
 * in the menu bar's message panel, invite, privacy link and logout, and how the menu bar's panels
 * switch. Tests seed the graph and cloud files through the base helpers, click through the UI,
 * then check the screen, the log, the request list from Requests and the social files.
 */
using Xunit;

namespace Tests
{
    /// <summary>The menu bar and the friends' scores.</summary>
    public class SocialTests : AppTest
    {
        const string Bar = "Canvas/Menu Bar/";

        [Fact]
        public void TargetPopup_ShowsTheScoresOfFriendsWhoReachedTheLevel_HighestFirst()
        {
            Graph(session: true);
            // Friend 1002 has a level 1 score of 1500 and friend 1003 has open_level 0, so only
            // 1002 and the player should be ranked.
            WriteCloud(@"{""1002"": {""session_id"": ""b"", ""open_level"": 2, ""level_statistics"": {""level_1"": {""star"": 3, ""score"": 1500}}},
                ""1003"": {""session_id"": ""c"", ""open_level"": 0}}");
            Progress(1, 2);
            ToMapSignedIn();
            Do("click Canvas/Map/Content/Levels/Level 1");
            Wait(0.7f);
            string compare = "Canvas/Level Target Popup/Friends/Facebook Score Compare/";
            // Signed in, the popup shows scores instead of its login button.
            Assert.False(Has("Canvas/Level Target Popup/Login"));
            Assert.Equal("Bob", Text(compare + "Slot1/Name"));
            Assert.Equal("1500", Text(compare + "Slot1/Score"));
            // The player's own entry comes second, below the friend's higher 1500.
            Assert.Equal("Ann", Text(compare + "Slot2/Name"));
            Assert.Equal("200", Text(compare + "Slot2/Score"));
            // The friend with open_level 0 gets no slot, so the list ends at two.
            Assert.False(Has(compare + "Slot3"));
        }

        [Fact]
        public void MenuBar_AcceptsASentLife_AndAnswersAnAskWithALife()
        {
            // The first request's data names no request type (another client's).
            Graph(session: true, requests: @"[{""id"": ""3"", ""from"": ""1002"", ""to"": ""1001"", ""data"": ""GIFT"", ""message"": ""gift""},
                {""id"": ""1"", ""from"": ""1002"", ""to"": ""1001"", ""data"": ""SENDLIFE"", ""message"": ""life""},
                {""id"": ""2"", ""from"": ""1003"", ""to"": ""1001"", ""data"": ""ASKFOR"", ""message"": ""ask""}]");
            Lives(5, 1000, 0);
            ToMapSignedIn();
            // A second visit to the map: the first visit's menu bar, now destroyed, still listens.
            PlayLevel(1);
            Do("click Game UI/Pause");
            Wait(0.7f);
            Do("click Game UI/Setting Popup/Home");
            Wait(0.5f);
            Do("click " + Bar + "Messages");
            Wait(0.7f);
            string rows = Bar + "Message Panel/Requests/Content/";
            Do("click " + rows + "Send Request Ui(Clone)/Get Life");
            Wait(0.5f);
            // Lives were already five, so accepting a life leaves the count at five.
            Assert.Equal("5", Text("Canvas/Header Bar/Lives"));
            // Only the SENDLIFE request is gone; the request with the untyped data is kept in the
            // list.
            Assert.Equal(new[] { "1002>1001 GIFT: gift", "1003>1001 ASKFOR: ask" }, Requests());
            Assert.False(Has(rows + "Send Request Ui(Clone)"));

            Do("click " + rows + "Ask Request UI(Clone)/Send Life");
            Wait(0.5f);
            // Answering the ask removes it and adds a SENDLIFE request from 1001 back to 1003
            // whose message names the player.
            Assert.Equal(new[] { "1002>1001 GIFT: gift", "1001>1003 SENDLIFE: Ann has sent you a free life." }, Requests());
            Assert.True(Has(Bar + "Message Panel/No Requests/Invite"));
            // With only the untyped request left, the panel shows its empty view, so that request
            // is never listed.
            Assert.False(Has(Bar + "Message Panel/Requests"));
        }

        [Fact]
        public void MenuBar_InvitesFriends_OpensThePrivacyPolicy_AndLogsOut()
        {
            Graph(session: true);
            ToMapSignedIn();
            Do("click " + Bar + "Messages");
            Wait(0.7f);
            Do("click " + Bar + "Message Panel/No Requests/Invite");
            // The invite is seen only in the log, by its prefix.
            Assert.True(Logged("[FB] AppInvite https://"));

            Do("click " + Bar + "Settings");
            Do("click " + Bar + "Setting Panel/Privacy");
            Assert.True(Logged("OpenURL http://calvorix.com/privacy-policy.html"));
            Assert.False(Has(Bar + "Setting Panel/Login"));
            Do("click " + Bar + "Setting Panel/Logout");
            Wait(0.7f);
            Assert.True(Open("Canvas/Disconnected Popup"));
            Assert.True(Has(Bar + "Setting Panel/Login") && !Has(Bar + "Setting Panel/Logout"));
            // Only the part of the facebook file after "sessions" is searched, so logout must have
            // removed this device's session.
            Assert.DoesNotContain("device-1", SocialFile("facebook.json").Split("sessions")[1]);
            Assert.Equal(Rainbow.LoadStatus.FacebookIsNotLoggedIn, Rainbow.LoadManager.Instance.Status);
        }

        [Fact]
        public void MenuBar_ShowsOnePanelAtATime_AndTurnsToTheLoggedInViewAfterALogin()
        {
            Graph(session: false);
            ToMap();
            Do("click " + Bar + "Messages");
            Wait(0.7f);
            Assert.True(Has(Bar + "Message Panel/Title: Messages") && Has(Bar + "Message Panel/Login"));
            // Signed out, the message panel shows a login button instead of the request views.
            Assert.False(Has(Bar + "Message Panel/No Requests"));
            Do("click " + Bar + "View Map");
            // Each menu button hides the panel that was open before it.
            Assert.True(Has(Bar + "Map Panel") && !Has(Bar + "Message Panel"));
            Do("click " + Bar + "Achievements");
            Assert.True(Has(Bar + "Achievement Panel") && !Has(Bar + "Map Panel"));
            Do("click " + Bar + "Settings");
            Assert.True(Has(Bar + "Setting Panel/Login") && Has(Bar + "Setting Panel/Sound On") && Has(Bar + "Setting Panel/Music On"));

            Do("click " + Bar + "Messages");
            Do("click " + Bar + "Message Panel/Login");
            // Logging in from the panel turns it to the signed-in view without reopening it.
            WaitFor("Canvas/Connect Success Popup/Close");
            Assert.True(Has(Bar + "Message Panel/No Requests/Invite"));
            Assert.False(Has(Bar + "Message Panel/Login"));

            Do("click " + Bar + "Close");
            Wait(0.7f);
            Assert.False(Has(Bar + "Background"));
            // Close destroys the menu bar group, so the game manager no longer holds it.
            Assert.Null(Rainbow.GameManager.Instance.GetPopupObject(Rainbow.PopupObjectType.MenuBarGroup));
        }
    }
}
