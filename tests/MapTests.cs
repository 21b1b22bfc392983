using EnginePlayer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The map's level buttons and starting a level from them.</summary>
    public class MapTests : AppTest
    {
        const string Levels = "Canvas/Map/Content/Levels/Level ";
        const string Popup = "Canvas/Level Target Popup/";

        static LevelUiManager Level(int n)
        {
            return GamePlayer.Find(Levels.TrimEnd() + " " + n).GetComponent<LevelUiManager>();
        }

        [Fact]
        public void Map_ShowsEachLevelsNumberTypeStatusAndStars_AndScrollsToTheOpenLevel()
        {
            Progress(4, 3, 1, 2, 0);
            ToMap();
            Assert.Equal("3", Text(Levels + "3/Number"));
            Assert.Equal(new[] { LevelType.Order, LevelType.Chocolate, LevelType.Order, LevelType.IceCream, LevelType.Fighting, LevelType.Order },
                new[] { Level(1).Type, Level(2).Type, Level(3).Type, Level(4).Type, Level(5).Type, Level(6).Type });

            // Levels up to the open one are complete, the next is active, later ones are locked.
            Assert.Equal(new[] { LevelStatus.Complete, LevelStatus.Active, LevelStatus.Lock },
                new[] { Level(4).Status, Level(5).Status, Level(6).Status });
            Assert.True(Has(Levels + "5"));
            Assert.True(Has(Levels + "6 [disabled]"));
            Assert.Same(Level(4).OrderSprites[1], Level(4).Button.GetComponent<Button>().image.sprite);
            Assert.Same(Level(5).FightingSprites[0], Level(5).Button.GetComponent<Button>().image.sprite);
            Assert.Same(Level(6).OrderSprites[2], Level(6).Button.GetComponent<Button>().image.sprite);

            // One star image: the one for the stars won.
            Assert.True(Has(Levels + "1/Star3") && !Has(Levels + "1/Star1") && !Has(Levels + "1/Star2"));
            Assert.True(Has(Levels + "2/Star1") && !Has(Levels + "2/Star3"));
            Assert.False(Show().Contains(Levels + "4/Star"));

            // Level 5 (y 1250) is brought to the middle of the 1920 high screen, less 100.
            Assert.Equal(960 - 1250 - 100, GamePlayer.Find("Canvas/Map/Content").transform.localPosition.y);
        }

        [Fact]
        public void LevelButton_OpensTheTargetPopup_AndPlayStartsTheLevelWithALife()
        {
            ToMap();
            Do("click " + Levels + "1");
            Wait(0.7f);
            Assert.Equal("Level 1", Text(Popup + "Level"));
            Assert.True(Has(Popup + "Order Goal") && Has(Popup + "Login"));
            Assert.False(Has(Popup + "Star1") || Has(Popup + "Friends"));
            Do("click " + Popup + "Play");
            Wait(0.5f);
            Assert.StartsWith("scene: Gameplay\n", Show());
            Assert.Equal(4, Rainbow.GameManager.Instance.LifeCount);

            Do("click Game UI/Pause");
            Wait(0.7f);
            Do("click Game UI/Setting Popup/Home");
            Wait(0.5f);
            Assert.Equal("4", Text("Canvas/Header Bar/Lives"));
            Assert.Matches("^(29:5\\d|30:00)$", Text("Canvas/Header Bar/Life Time"));
        }

        [Fact]
        public void TargetPopup_ShowsTheStarsWon_AndTheGoalOfTheLevelsType_AndCloseForgetsTheLevel()
        {
            Progress(5, 3, 2, 1, 0, 0);
            ToMap();
            Do("click " + Levels + "2");
            Wait(0.7f);
            Assert.True(Has(Popup + "Star1") && Has(Popup + "Star2") && !Has(Popup + "Star3"));
            Assert.True(Has(Popup + "Chocolate Goal") && !Has(Popup + "Order Goal"));
            Do("click " + Popup + "Close");
            Wait(0.7f);
            Assert.False(Has("Canvas/Level Target Popup"));
            Assert.Equal(0, Rainbow.GameManager.Instance.PlayingLevel);

            Do("click " + Levels + "4");
            Wait(0.7f);
            Assert.True(Has(Popup + "Hidden Goal") && !Has(Popup + "Chocolate Goal") && !Has(Popup + "Star1"));
            Do("click " + Popup + "Close");
            Wait(0.7f);
            Do("click " + Levels + "5");
            Wait(0.7f);
            Assert.True(Has(Popup + "Boss Goal") && !Has(Popup + "Hidden Goal"));
        }

        [Fact]
        public void RateAutoPopup_ComesOnlyPastLevelTen()
        {
            Progress(10);
            ToMap();
            Assert.False(Has("Canvas/Rate Auto Popup"));
            Relaunch(() => Progress(11));
            Wait(0.5f);
            Assert.True(Open("Canvas/Rate Auto Popup"));
        }
    }
}
