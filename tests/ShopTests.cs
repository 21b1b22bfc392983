/*
 * Checks buying coin packs from the map's shop. Buy opens the shop, clicks a pack and waits for
 * the Connecting Store popup; PayForTest(true) makes the following purchases paid, otherwise they
 * fail. Results are read from the header texts, the ES2 store and the game manager.
 */
using UnityEngine.Purchasing;
using Xunit;

namespace Tests
{
    /// <summary>Buying coin packs from the map's shop.</summary>
    public class ShopTests : AppTest
    {
        const string Header = "Canvas/Header Bar/";

        void Buy(int pack)
        {
            Do("click " + Header + "Buy Coins");
            Wait(0.7f);
            Do("click Canvas/Shop Popup/Pack " + pack);
            // The test fails if the store connection popup does not show within a second of the
            // click.
            WaitFor("Canvas/Connecting Store Popup", 1);
        }

        [Fact]
        public void CoinPack_Unpaid_ShowsPurchaseFailed_AndKeepsTheCoins()
        {
            ToMap();
            Buy(1);
            WaitFor("Canvas/Purchase Failed Popup", 3);
            Assert.True(Open("Canvas/Purchase Failed Popup"));
            Assert.False(Has("Canvas/Connecting Store Popup"));
            // The failure popup closes by itself within two seconds.
            Wait(2);
            Assert.False(Has("Canvas/Purchase Failed Popup"));
            Assert.Equal("100", Text(Header + "Coins"));
            // A failed purchase changes neither the coins, still 100, nor ShowAd, still 1.
            Assert.Equal(100, Rainbow.GameManager.Instance.Coin);
            Assert.Equal(1, Rainbow.GameManager.Instance.ShowAd);
        }

        [Fact]
        public void CoinPacks_Paid_AddCoinsAndStopAds_AndPacksPastTheSecondGiveUnlimitedLives()
        {
            Lives(2, 1000, 0);
            ToMap();
            StandardPurchasingModule.PayForTest(true);
            Buy(2);
            WaitFor("Canvas/Purchase Success Popup", 3);
            Wait(2);
            Assert.False(Has("Canvas/Purchase Success Popup"));
            Assert.Equal("400", Text(Header + "Coins"));
            Assert.Equal(400, ES2.Load<int>("data.txt?tag=coin"));
            // A paid pack sets show_ad to 0 in the device store.
            Assert.Equal(0, ES2.Load<int>("data.txt?tag=show_ad"));
            Assert.Equal("2", Text(Header + "Lives"));

            Buy(3);
            WaitFor("Canvas/Purchase Success Popup", 3);
            Wait(2);
            Assert.Equal("1200", Text(Header + "Coins"));
            Assert.True(Has(Header + "Unlimited Lives"));
            // The pattern accepts 1:59:00 to 1:59:59, so the timer has run down less than a
            // minute.
            Assert.Matches("^1:59:[0-5]\\d$", Text(Header + "Life Time"));
            // Unlimited lives also fill the count to five.
            Assert.Equal(5, Rainbow.GameManager.Instance.LifeCount);

            Relaunch();
            Assert.True(Has(Header + "Unlimited Lives"));
            Assert.Equal("1200", Text(Header + "Coins"));
        }
    }
}
