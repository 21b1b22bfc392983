/*
 * Drives levels to their end. Each test writes a level's data, starts it, makes a swap picked by
 * Moves, then waits for the Win, Out Of Move, Shop or Lose popup and checks the board, the texts
 * shown, saved values, lives, coins and the log. WaitFor here polls for an object to be active
 * rather than for a shown line.
 */
using System.Linq;
using EnginePlayer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using dortatia;

namespace Tests
{
    /// <summary>The end of a level: the win with its bonus moves, and running out of moves.</summary>
    public class GameplayEndTests : GameplayTest
    {
        /// <summary>Runs frames until the object is active (or the time runs out).</summary>
        void WaitFor(string path, float max = 30)
        {
            // With the default 30 s this is at most 120 waits, and the check after the loop
            // reports the full Show output if the object never came.
            for (float t = 0; t < max && !Active(path); t += 0.25f) Wait(0.25f);
            Assert.True(Active(path), path + " never came\n" + Show());
        }

        [Fact]
        public void WinPlaysBonusMovesThenWinPopupSavesStarsScoreAndCoinsAndGoesNext()
        {
            Level(1, Shipped(1, 3, "[[1,0,3]]"));
            Play(1, 0);
            // The first swap that lines up blue pieces is taken. Moves scans from row 0 upward, so
            // the choice is the same on each run.
            Do(Moves().First(m => m.Type == Item.Type.BLUE).ToString());
            WaitFor("Game UI/Win Message Popup");
            // Board.moves is read while the Win Message Popup shows. The 2 moves left are then
            // spent by the bonus, so the Moves text reads 0 once the Win Popup comes.
            Assert.Equal(2, Board.moves);
            int score = Board.score;
            Assert.Equal("Character1_anim1_appear", GamePlayer.Find("Target Manager/Main Character").GetComponent<MainCharacter>().animator.lastState);

            WaitFor("Game UI/Win Popup/Next");
            Wait(1.5f);
            Assert.Equal("0", Text("Game UI/Moves"));
            Assert.True(Board.score >= score + 1000);
            // Stars come from the level's thresholds of 500, 2000 and 4000. For example, a score
            // of 2500 gives 2, so Star2 must be active and Star3 not.
            int stars = Board.score >= 4000 ? 3 : Board.score >= 2000 ? 2 : Board.score >= 500 ? 1 : 0;
            Assert.Equal(Board.score.ToString(), Text("Game UI/Win Popup/Score"));
            Assert.Equal("10", Text("Game UI/Win Popup/Coin Bonus"));
            Assert.Equal(stars >= 3, Active("Game UI/Win Popup/Star3"));
            Assert.Equal(stars >= 2, Active("Game UI/Win Popup/Star2"));
            Assert.Equal("1", Saved("open_level"));
            Assert.Equal(stars.ToString(), Saved("level_1_star"));
            Assert.Equal(Board.score.ToString(), Saved("level_1_score"));
            // Coins go from 100 to 110 through the Coin Bonus of 10 shown in the popup.
            Assert.Equal("110", Saved("coin"));
            Assert.Equal(5, Rainbow.GameManager.Instance.LifeCount);
            Assert.Contains(Host.Log, l => l.StartsWith("Analytics.CustomEvent Gameover") && l.Contains("Success=True"));

            Do("click Game UI/Win Popup/Share", "wait 0.1");
            Assert.Contains(Host.Log, l => l.StartsWith("[FB] ShareLink") && l.Contains("I earned " + stars + " stars when completing level 1 "));

            Do("click Game UI/Win Popup/Next");
            WaitOpen();
            // Next starts level 2, and the life count drops from 5 to 4.
            Assert.Equal(2, Rainbow.GameManager.Instance.PlayingLevel);
            Assert.Equal(4, Rainbow.GameManager.Instance.LifeCount);
            Assert.True(Active("Target Manager/Chocolate Target(Clone)"));
        }

        [Fact]
        public void WinWithMoreStarsButALowerScoreKeepsTheBestOfEach()
        {
            // Thresholds of 10, 20 and 30 make this win worth 3 stars while its score stays far
            // below the saved 99999. So the saved stars rise while the saved score is kept.
            Level(1, Shipped(1, 3, "[[1,0,3]]").Replace("\"ScoreStar1\": 500, \"ScoreStar2\": 2000, \"ScoreStar3\": 4000",
                "\"ScoreStar1\": 10, \"ScoreStar2\": 20, \"ScoreStar3\": 30"));
            Play(1, 1, ", \"level_1_star\": \"1\", \"level_1_score\": \"99999\"");
            Do(Moves().First(m => m.Type == Item.Type.BLUE).ToString());
            WaitFor("Game UI/Win Popup/Next");
            Wait(1.5f);
            Assert.Equal("3", Saved("level_1_star"));
            Assert.Equal("99999", Saved("level_1_score"));
        }

        [Fact]
        public void WinMessageGoesOnceShown_SoAPauseInTheBonusPausesTheBoard()
        {
            Level(1, Shipped(1, 10, "[[1,0,3]]"));
            Play(1);
            Do(Moves().First(m => m.Type == Item.Type.BLUE).ToString());
            WaitFor("Game UI/Win Message Popup");
            // By 2.5 s the win message has left the open popups, so Pause during the bonus reaches
            // the board and sets its PAUSED flag.
            Wait(2.5f);
            Assert.Null(Rainbow.GameManager.Instance.GetPopupObject(Rainbow.PopupObjectType.WinMessagePopup));
            Do("click Game UI/Pause", "wait 0.1");
            Assert.True((Board.state & Board.State.PAUSED) != 0);
        }

        [Fact]
        public void WinOnTheLastMoveBeatsOutOfMovesAndCloseGoesToTheMap()
        {
            Level(2, Shipped(2, 1, "[[1,1,3]]"));
            Play(2);
            // This swap is both the last move and the winning one, so the Win Popup must come and
            // Out Of Move must stay hidden.
            Do("swipe 3 2 right");
            WaitFor("Game UI/Win Popup/Close");
            Assert.False(Active("Game UI/Out Of Move Popup"));
            Do("click Game UI/Win Popup/Close", "wait 2");
            Assert.Equal("Map Scene", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void OutOfMovesBuysFiveMovesFor25Coins()
        {
            Level(1, Shipped(1, 1, "[[1,0,8]]"));
            Play(1);
            Do(Moves()[0].ToString());
            WaitFor("Game UI/Out Of Move Popup/Buy Moves");
            // Five moves cost 25 coins: 100 are shown before buying, 75 are saved after, and Moves
            // reads 5.
            Assert.Equal("100", Text("Game UI/Out Of Move Popup/Coins"));
            Do("click Game UI/Out Of Move Popup/Buy Moves");
            WaitOpen();
            Assert.False(Active("Game UI/Out Of Move Popup"));
            Assert.False(Active("Game UI/Lose Popup"));
            Assert.Equal("5", Text("Game UI/Moves"));
            Assert.Equal("75", Saved("coin"));
        }

        [Fact]
        public void OutOfMovesWithTooFewCoinsOpensTheShopThenLosePopupReplaysAndCloses()
        {
            Level(1, Shipped(1, 1, "[[1,0,8]]"));
            Play(1, 5, ", \"coin\": \"10\"");
            Do(Moves()[0].ToString());
            WaitFor("Game UI/Out Of Move Popup/Buy Moves");
            // With 10 coins, below the 25 that five moves cost, Buy Moves opens the Shop Popup
            // instead, and the move count stays 0.
            Do("click Game UI/Out Of Move Popup/Buy Moves", "wait 1");
            Assert.True(Active("Game UI/Shop Popup"));
            Assert.Equal(0, Board.moves);
            Do("click Game UI/Shop Popup/Close", "wait 1", "click Game UI/Out Of Move Popup/Close");
            WaitFor("Game UI/Lose Popup/Replay");
            Wait(1.5f);
            // The loss takes a life: the popup shows Life4 but not Life5, and Replay then starts
            // the level with 3 lives.
            Assert.True(Active("Game UI/Lose Popup/Lost A Life"));
            Assert.True(Active("Game UI/Lose Popup/Life4"));
            Assert.False(Active("Game UI/Lose Popup/Life5"));
            Assert.Contains(Host.Log, l => l.StartsWith("Analytics.CustomEvent Gameover") && l.Contains("Success=False"));

            Do("click Game UI/Lose Popup/Replay");
            WaitOpen();
            Assert.Equal(3, Rainbow.GameManager.Instance.LifeCount);
            Do(Moves()[0].ToString());
            WaitFor("Game UI/Out Of Move Popup/Close");
            Do("click Game UI/Out Of Move Popup/Close");
            WaitFor("Game UI/Lose Popup/Close");
            Do("click Game UI/Lose Popup/Close", "wait 2");
            Assert.Equal("Map Scene", SceneManager.GetActiveScene().name);
        }
    }
}
