using System;
using System.Linq;
using UnityEngine;
using Xunit;
using dortatia;

namespace Tests
{
    /// <summary>Boosters, and each kind of target counting down.</summary>
    public class GameplayTargetTests : GameplayTest
    {
        [Fact]
        public void BoostersClearACellARowAndAColumnWithoutSpendingAMove()
        {
            Play(1);
            Do("click Game UI/Hammer Booster", "tap 3 3");
            Assert.Equal(1, Empty());
            Assert.Null(Board.items[3, 3]);
            Assert.Equal("2", Text("Game UI/Hammer Booster/Number/Count"));
            Assert.False(BoosterManager.Instance.boosters[0].isOn);
            WaitOpen();

            Do("click Game UI/Horizontal Booster", "tap 2 2");
            Assert.Equal(7, Empty());
            for (int c = 0; c < 7; c++) Assert.Null(Board.items[2, c]);
            WaitOpen();

            Do("click Game UI/Vertical Booster", "tap 4 5");
            Assert.Equal(7, Empty());
            for (int r = 0; r < 7; r++) Assert.Null(Board.items[r, 5]);
            WaitOpen();

            Assert.Equal("2", Text("Game UI/Horizontal Booster/Number/Count"));
            Assert.Equal("2", Text("Game UI/Vertical Booster/Number/Count"));
            Assert.Equal(30, Board.moves);
            Assert.Equal("Hammer|Horz|Vert", Board.usedBooster);
            Assert.Equal("2", Saved("single_booster"));
            Assert.Equal("2", Saved("vertical_booster"));
        }

        [Fact]
        public void BoosterWithNoneLeftOpensItsPopupInstead()
        {
            Play(1, 5, ", \"single_booster\": \"0\"");
            Assert.True(Active("Game UI/Hammer Booster/Buy"));
            Do("click Game UI/Hammer Booster", "wait 1");
            Assert.True(Active("Game UI/Single Booster Popup"));
            Assert.False(BoosterManager.Instance.boosters[0].isOn);
            Assert.False(BoosterManager.Instance.isActiveBooster());
        }

        /// <summary>Waits for the board, then for the pieces flying to the targets to land.</summary>
        void Settle()
        {
            WaitOpen();
            Wait(2);
        }

        /// <summary>Plays the first move that passes the check.</summary>
        void PlayFirst(Func<Move, bool> check)
        {
            Do(Moves().First(check).ToString());
            Settle();
        }

        [Fact]
        public void FruitTargetCountsItsColour()
        {
            Play(1);
            PlayFirst(m => m.Type == Item.Type.BLUE);
            Assert.True(int.Parse(Text("Target Manager/Blue Target(Clone)/textCounter")) < 8);
            Assert.Equal("8", Text("Target Manager/Red Target(Clone)/textCounter"));
        }

        [Fact]
        public void ChocolateTargetCountsHitsOnChocolate()
        {
            Play(2);
            PlayFirst(m => m.Cells.Any(p => p.r >= 2 && p.r <= 4 && p.c >= 1 && p.c <= 5));
            Assert.True(int.Parse(Text("Target Manager/Chocolate Target(Clone)/textCounter")) < 12);
        }

        [Fact]
        public void BiscuitTargetCountsHitsBesideBiscuits()
        {
            Play(3);
            var biscuits = new[] { (r: 0, c: 0), (r: 0, c: 7), (r: 2, c: 1), (r: 2, c: 6) };
            PlayFirst(m => m.Cells.Any(p => biscuits.Any(k => Math.Abs(k.r - p.r) + Math.Abs(k.c - p.c) == 1)));
            Assert.True(int.Parse(Text("Target Manager/Biscuit Target(Clone)/textCounter")) < 6);
        }

        [Fact]
        public void HiddenTargetCountsAPrizeOnceAllItsSugarIsCleared()
        {
            Play(4);
            Assert.Equal("3", Text("Target Manager/Hidden Target(Clone)/txtCounter"));
            Do("click Game UI/Horizontal Booster", "tap 5 0");
            WaitOpen();
            Assert.Equal("3", Text("Target Manager/Hidden Target(Clone)/txtCounter"));
            Do("click Game UI/Hammer Booster", "tap 5 3");
            Settle();
            Wait(1);
            Assert.Equal("2", Text("Target Manager/Hidden Target(Clone)/txtCounter"));
        }

        [Fact]
        public void BossTargetLosesHealthForItsPieces()
        {
            Play(5);
            Assert.Equal("100%", Text("Target Manager/Boss Target(Clone)/healthText"));
            PlayFirst(m => m.Type == Item.Type.BLUE || m.Type == Item.Type.RED);
            Assert.NotEqual("100%", Text("Target Manager/Boss Target(Clone)/healthText"));
        }

        [Fact]
        public void MilkAndHoneyTargetsCountHitsOnTheCowAndOnHoney()
        {
            Play(6);
            Assert.Equal(Item.Type.BEE, Board.items[6, 6].type);
            Do("click Game UI/Hammer Booster", "tap 6 6");
            WaitOpen();
            Assert.True(Board.tiles[6, 6].isCrushHoney());
            Assert.Equal("4", Text("Target Manager/Honey Target(Clone)/textCounter"));
            Do("click Game UI/Hammer Booster", "tap 6 6");
            Settle();
            Assert.False(Board.tiles[6, 6].isCrushHoney());
            Assert.Equal("3", Text("Target Manager/Honey Target(Clone)/textCounter"));

            Assert.Equal("5", Text("Target Manager/Milk Target(Clone)/textCounter"));
            Do("click Game UI/Vertical Booster", "tap 3 3");
            Settle();
            Assert.True(int.Parse(Text("Target Manager/Milk Target(Clone)/textCounter")) < 5);
        }
    }
}
