using System;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Lives: spent, won back over time, unlimited, bought and asked for.</summary>
    public class LivesTests : AppTest
    {
        const string Header = "Canvas/Header Bar/";

        /// <summary>The countdown shown as MM:SS, in seconds.</summary>
        int Countdown()
        {
            string[] parts = Text(Header + "Life Time").Split(':');
            return int.Parse(parts[0]) * 60 + int.Parse(parts[1]);
        }

        [Fact]
        public void Lives_ComeBackOneEveryHalfHour_CountingTheTimeAway()
        {
            // Left 700 s ago with 600 s to the next life: one life back, 1700 s to the next.
            Lives(3, 600, 700);
            ToMap();
            Assert.Equal("4", Text(Header + "Lives"));
            Assert.InRange(Countdown(), 1680, 1700);
            Assert.True(Has(Header + "Ask For Life"));

            // Away long enough for every missing life: full at once.
            Relaunch(() => Lives(1, 600, 4 * 1800 + 60));
            Assert.Equal("5", Text(Header + "Lives"));
            Assert.Equal("Full", Text(Header + "Life Time"));
            Assert.False(Has(Header + "Ask For Life"));

            // While the map is open the countdown runs on and gives the life when it ends.
            Relaunch(() => Lives(4, 2, 0));
            Assert.Equal("4", Text(Header + "Lives"));
            Wait(2);
            Assert.Equal("5", Text(Header + "Lives"));
            Assert.Equal("Full", Text(Header + "Life Time"));
        }

        [Fact]
        public void Lives_AwayLongerThanAHalfHour_CountFromTheRunningCountdown()
        {
            // 100 s to the next life, back after 1900 s: lives came at 100 s and at 1900 s.
            Lives(2, 100, 1900);
            ToMap();
            Assert.Equal("4", Text(Header + "Lives"));
            Assert.InRange(Countdown(), 1780, 1800);
        }

        [Fact]
        public void UnlimitedLives_ShowTheirCountdown_AndPlayingSpendsNone()
        {
            PlayerPrefs.SetString("PrefsLifeUnlimitedStartTime", DateTime.Now.AddHours(-1).ToString());
            PlayerPrefs.Save();
            ToMap();
            Assert.True(Has(Header + "Unlimited Lives"));
            Assert.Null(Text(Header + "Lives"));
            Assert.Matches("^0:59:[0-5]\\d$", Text(Header + "Life Time"));
            PlayLevel(1);
            Assert.StartsWith("scene: Gameplay\n", Show());
            Assert.Equal(5, Rainbow.GameManager.Instance.LifeCount);
        }

        [Fact]
        public void WithoutLives_PlayOffersLivesForCoins_AndTheShopWhenCoinsAreShort()
        {
            ES2.Save(30, "data.txt?tag=coin");
            Lives(0, 1000, 0);
            ToMap();
            Assert.Equal("0", Text(Header + "Lives"));
            PlayLevel(1);
            Assert.StartsWith("scene: Map Scene\n", Show());
            Assert.True(Open("Canvas/Ask For Life Popup"));
            Do("click Canvas/Ask For Life Popup/Buy Life");
            Wait(0.7f);
            Assert.False(Has("Canvas/Ask For Life Popup"));
            Assert.Equal("5", Text(Header + "Lives"));
            Assert.Equal("5", Text(Header + "Coins"));
            Assert.True(Logged("Analytics.CustomEvent Ask For Life {Action=Buy Life, Coin=30"));

            // 5 coins left: the header's Ask For Life button, then Buy Life opens the shop.
            Relaunch(() => Lives(2, 1000, 0));
            Do("click " + Header + "Ask For Life");
            Wait(0.7f);
            Do("click Canvas/Ask For Life Popup/Buy Life");
            Wait(0.7f);
            Assert.True(Open("Canvas/Shop Popup"));
            Assert.True(Has("Canvas/Ask For Life Popup/Buy Life"));
            Assert.Equal("2", Text(Header + "Lives"));
            Assert.Equal("5", Text(Header + "Coins"));
        }

        [Fact]
        public void AskForLife_WhenLoggedOut_LogsInFirst_ThenAsksEveryFriend()
        {
            Graph(session: false);
            Lives(2, 1000, 0);
            ToMap();
            Do("click " + Header + "Ask For Life");
            Wait(0.7f);
            Do("click Canvas/Ask For Life Popup/Ask For Life");
            WaitFor("Canvas/Connect Success Popup/Close");
            Assert.Empty(Requests());
            Do("click Canvas/Connect Success Popup/Close");
            Wait(1);
            Assert.Equal(new[] { "1001>1002 ASKFOR: Ann has asked you to send them a free life.",
                "1001>1003 ASKFOR: Ann has asked you to send them a free life." }, Requests());
        }
    }
}
