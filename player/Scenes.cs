// Part of the stand-in for the engine's player: the scenes, built in code with the objects the
// scripts look up (names, tags) and the fields and button calls the scenes bind.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Rainbow;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using dortatia;

namespace EnginePlayer
{
    /// <summary>
    /// Each Build method starts with Singletons, so every scene gets its own Sound Manager object.
    /// The objects are made in the order written, and the order is what the other comments rely on.
    /// </summary>
    static class Scenes
    {
        /// <summary>
        /// Public, unlike the other five scene names, which appear only as literals in Register.
        /// </summary>
        public const string Splash = "Splash Scene";

        /// <summary>
        /// These strings must match the names that scripts compare against. AskForLifePopup, for
        /// example, tests ActiveSceneName against "Map Scene" and "Gameplay", so renaming an entry
        /// here would make those branches never match.
        /// </summary>
        public static void Register()
        {
            Host.RegisterScene(Splash, BuildSplash);
            Host.RegisterScene("Load Scene", BuildLoad);
            Host.RegisterScene("Loading Scene", BuildLoading);
            Host.RegisterScene("Main Scene", BuildMain);
            Host.RegisterScene("Map Scene", BuildMap);
            Host.RegisterScene("Gameplay", BuildGameplay);
        }

        /// <summary>
        /// The sound singleton every scene holds, with its sources and clips; the first one woken is
        /// kept across scenes and later copies destroy themselves. (AnalyticsManager has no wired
        /// fields and is made on first use: one in the Load Scene would call FB.Init before
        /// FacebookWrapper.Init, whose init callback then never comes.)
        /// </summary>
        static void Singletons()
        {
            GameObject soundObj = B.Go("Sound Manager");
            SoundManager sound = soundObj.AddComponent<SoundManager>();
            // Every public field of type AudioClip gets the clip named after the field. Every
            // AudioClip[] field gets five clips with the suffixes 1 to 5, so a field x gets x1 to
            // x5. Fields of any other type are skipped.
            foreach (var f in typeof(SoundManager).GetFields())
            {
                if (f.FieldType == typeof(AudioClip)) f.SetValue(sound, B.Clip(f.Name));
                else if (f.FieldType == typeof(AudioClip[])) f.SetValue(sound, new[] { B.Clip(f.Name + 1), B.Clip(f.Name + 2), B.Clip(f.Name + 3), B.Clip(f.Name + 4), B.Clip(f.Name + 5) });
            }
            // The two sources are set by name after the loop, because the loop fills only clip
            // fields.
            sound.efxSound = B.Add<AudioSource>("Effects", soundObj);
            sound.musicSound = B.Add<AudioSource>("Music", soundObj);
        }

        static void BuildSplash()
        {
            Singletons();
            // The splash manager gets no wired fields, only its object.
            B.Go("Splash Scene Manager").AddComponent<SplashSceneManager>();
        }

        static void BuildLoad()
        {
            Singletons();
            GameObject canvas = B.Ui("Canvas");
            LoadSceneManager manager = B.Go("Load Scene Manager").AddComponent<LoadSceneManager>();
            // StatusText is the only field set on LoadSceneManager. It is built with the canvas
            // from two lines up, so the canvas must be made first.
            manager.StatusText = B.AddUi<Text>("Status", canvas);
        }

        static void BuildLoading()
        {
            Singletons();
            B.Go("Loading Scene Manager").AddComponent<LoadingSceneManager>();
        }

        static void BuildMain()
        {
            Singletons();
            GameObject canvas = B.Ui("Canvas");
            MainSceneManager manager = B.Go("Main Scene Manager").AddComponent<MainSceneManager>();
            // The handler names are plain strings, so the compiler does not catch it if
            // PlayOnClick or LoginWithFacebookOnClick is renamed in MainSceneManager.
            manager.Play = B.Btn("Play", canvas, manager, "PlayOnClick");
            manager.LoginWithFacebook = B.Btn("Login With Facebook", canvas, manager, "LoginWithFacebookOnClick");
        }

        /// <summary>The shipped levels: the numbered files in Resources/Levels.</summary>
        static int LevelCount()
        {
            string dir = Path.Combine(Host.ResourcesPath, "Levels");
            int count = 0;
            // A missing folder gives 0 levels, and the map then holds only its Start and End
            // placeholders.
            if (Directory.Exists(dir))
            {
                foreach (string file in Directory.GetFiles(dir))
                {
                    // Only names made entirely of digits with a .json or .txt extension count. For
                    // example, 12.json and 3.txt count, but level1.json and 12.json.meta do not. A
                    // 5.json and a 5.txt count as two, so the result is a count of files, not a
                    // highest level number.
                    if (Regex.IsMatch(Path.GetFileName(file), @"^\d+\.(json|txt)$")) count++;
                }
            }
            return count;
        }

        static void BuildMap()
        {
            Singletons();
            GameObject canvas = B.Ui("Canvas");

            // The map: child k of Levels is level k. Child 0 and the child after the last level
            // are inactive placeholders (the map scrolls to child OpenLevel + 1).
            GameObject mapObj = B.Ui("Map", canvas);
            // Each of the three tagged objects in this scene (map, header bar, menu bar) gets its
            // tag just before its main component.
            mapObj.tag = "MapSceneManager";
            MapSceneManager map = mapObj.AddComponent<MapSceneManager>();
            map.Content = B.Ui("Content", mapObj);
            map.Levels = B.Ui("Levels", map.Content);
            B.Inactive(B.Ui("Start", map.Levels));
            // The same List reference is assigned to all four sprite fields of every level, so a
            // change to one affects them all.
            List<Sprite> sprites = B.SpriteList(3);
            int levels = LevelCount();
            // Levels run from 1 to the count, so level k is child k after Start. With 0 levels the
            // loop does not run.
            for (int k = 1; k <= levels; k++)
            {
                GameObject levelObj = B.Ui("Level " + k, map.Levels);
                // Each level sits 250 units above the one before: level 1 at y 250, level 10 at y
                // 2500.
                levelObj.transform.localPosition = new Vector3(0, 250 * k, 0);
                LevelUiManager level = levelObj.AddComponent<LevelUiManager>();
                level.Button = B.BtnOn(levelObj, level, "LevelButtonOnClick").gameObject;
                level.LevelTextMeshPro = B.Tmp("Number", levelObj);
                // Star1 to Star3 are appended to StarImages in order, so index 0 holds the first
                // star.
                for (int s = 1; s <= 3; s++) level.StarImages.Add(B.AddUi<RawImage>("Star" + s, levelObj));
                level.ChocolateSprites = sprites;
                level.FightingSprites = sprites;
                level.IceCreamSprites = sprites;
                level.OrderSprites = sprites;
            }
            // End sits one step past the last level. With 20 levels it is at y 250 × 21 = 5250.
            B.Inactive(B.Ui("End", map.Levels)).transform.localPosition = new Vector3(0, 250 * (levels + 1), 0);

            // Header bar: coins and lives.
            GameObject headerObj = B.Ui("Header Bar", canvas);
            headerObj.tag = "HeaderBarGroup";
            HeaderBarGroup header = headerObj.AddComponent<HeaderBarGroup>();
            // HeaderBarGroup and LifeManager share the one tagged Header Bar object.
            LifeManager life = headerObj.AddComponent<LifeManager>();
            header.CoinAmountTextMeshPro = B.Tmp("Coins", headerObj);
            // The Buy Coins button is not stored; only its binding to BuyCoinButtonOnClick
            // matters.
            B.Btn("Buy Coins", headerObj, header, "BuyCoinButtonOnClick");
            life.LifeCountTextMeshPro = B.Tmp("Lives", headerObj);
            life.LifeTimeTextMeshPro = B.Tmp("Life Time", headerObj);
            life.LifeUnlimitedImage = B.AddUi<RawImage>("Unlimited Lives", headerObj);
            life.AskForLifeButton = B.Btn("Ask For Life", headerObj, life, "AskForLifeButtonOnClick");

            MenuBar(canvas);
        }

        /// <summary>
        /// The menu bar: its buttons, the four panels (messages, map, achievements, settings) and
        /// the slide-in popup it shows them in.
        /// </summary>
        static void MenuBar(GameObject canvas)
        {
            GameObject barObj = B.Ui("Menu Bar", canvas);
            barObj.tag = "MenuBarGroup";
            MenuBarManager bar = barObj.AddComponent<MenuBarManager>();
            PopupManager popup = barObj.AddComponent<PopupManager>();
            // Type, ObjectType and Direction are set before the popup is used, so the menu bar
            // slides in from the right.
            popup.Type = PopupManager.PopupType.MenuBarGroup;
            popup.ObjectType = PopupObjectType.MenuBarGroup;
            popup.Direction = PopupManager.MoveDirection.RightToLeft;
            // The menu bar is its own popup: PopupManager is given barObj, the object it sits on.
            popup.Popup = barObj;
            popup.Background = B.Inactive(B.Ui("Background", barObj));

            // Handler names must match exactly as spelled, including ViewmapButtonOnClick here and
            // privacyButtonOnClick below.
            B.Btn("Messages", barObj, bar, "MessageButtonOnClick");
            B.Btn("View Map", barObj, bar, "ViewmapButtonOnClick");
            B.Btn("Achievements", barObj, bar, "AchievementButtonOnClick");
            B.Btn("Settings", barObj, bar, "SettingButtonOnClick");
            B.Btn("Close", barObj, bar, "CloseButtonOnClick");

            // The order is messages, map, achievements, settings. The code below reads Panels[0]
            // and Panels[3] by position, so the order must not change.
            bar.Panels = new List<GameObject>
            {
                B.Inactive(B.Ui("Message Panel", barObj)),
                B.Inactive(B.Ui("Map Panel", barObj)),
                B.Inactive(B.Ui("Achievement Panel", barObj)),
                B.Inactive(B.Ui("Setting Panel", barObj)),
            };

            // Message panel: 0 always, 1 logged out, 2 logged in without requests, 3 the list.
            GameObject messages = bar.Panels[0];
            GameObject list = B.Ui("Requests", messages);
            bar.FacebookRequestContent = B.Ui("Content", list);
            bar.MessagePanelObjects = new List<GameObject>
            {
                B.Tmp("Title", messages, "Messages").gameObject,
                B.Btn("Login", messages, bar, "FacebookLoginButtonOnClick").gameObject,
                B.Tmp("No Requests", messages, "No messages").gameObject,
                list,
            };
            // Invite is built on MessagePanelObjects[2], the No Requests text, so the order of
            // that list must stay as it is.
            B.Btn("Invite", bar.MessagePanelObjects[2], bar, "FacebookInviteButtonOnClick");

            // Setting panel: 0 logged out, 1 logged in, 2/3 sound on/off, 4/5 music on/off.
            GameObject settings = bar.Panels[3];
            // Both sound buttons bind SoundButtonOnClick and both music buttons bind
            // MusicButtonOnClick, so the index in this list is what separates on from off.
            bar.SettingPanelObjects = new List<GameObject>
            {
                B.Btn("Login", settings, bar, "FacebookLoginButtonOnClick").gameObject,
                B.Btn("Logout", settings, bar, "FacebookLogoutButtonOnClick").gameObject,
                B.Btn("Sound On", settings, bar, "SoundButtonOnClick").gameObject,
                B.Btn("Sound Off", settings, bar, "SoundButtonOnClick").gameObject,
                B.Btn("Music On", settings, bar, "MusicButtonOnClick").gameObject,
                B.Btn("Music Off", settings, bar, "MusicButtonOnClick").gameObject,
            };
            // Privacy is not in SettingPanelObjects, so the index-based show and hide for that
            // list does not include it.
            B.Btn("Privacy", settings, bar, "privacyButtonOnClick");
        }

        static void BuildGameplay()
        {
            Singletons();

            // The camera shows 10.8 x 19.2 units, the 1080 x 1920 screen at 100 pixels a unit.
            Camera camera = B.Add<Camera>("Main Camera", null);
            camera.gameObject.tag = "MainCamera";
            camera.orthographic = true;
            // orthographicSize is half the visible height: 19.2 / 2 = 9.6. The width of 10.8 holds
            // only on a 9:16 screen.
            camera.orthographicSize = 9.6f;
            // At z = -10 the camera sits in front of sprites at z = 0 and looks along +z, which is
            // Unity's default facing.
            camera.transform.position = new Vector3(0, 0, -10);

            GameObject backdrop = B.Go("Backdrop");
            B.Renderer("Board", backdrop, B.Sprite(108, 192));
            B.Renderer("Header", backdrop);

            Configuration config = B.Go("Configuration").AddComponent<Configuration>();
            // 14 normal item sprites are set. The 6 special sets below match Configuration's
            // default maxColors of 6.
            config.itemSpriteNormal = B.Sprites(14);
            config.itemSpriteSpecial = new Configuration.SpecialSprite[6];
            for (int i = 0; i < 6; i++)
            {
                // Each of the six sets gets six separate sprites; none are shared between sets.
                config.itemSpriteSpecial[i] = new Configuration.SpecialSprite
                {
                    stripedH = B.Sprite(), stripedV = B.Sprite(), wrapped = B.Sprite(),
                    crossed = B.Sprite(), squared = B.Sprite(), coloredBomb = B.Sprite(),
                };
            }
            config.frostingSprite = B.Sprites(7);
            config.iceSprite = B.Sprites(7);
            config.lockSprite = B.Sprite();
            config.portSprite = B.Sprites(12);
            config.hiddenItems = Prefabs.HiddenItems;

            // The game UI: moves, score, stars, pause, boosters and the goals left.
            GameObject ui = B.Ui("Game UI");
            B.Ui("Screen Overlay", ui);
            PlaySceneManager play = B.Go("Play Scene Manager").AddComponent<PlaySceneManager>();
            B.Btn("Pause", ui, play, "PauseButtonOnClick");
            TextMeshProUGUI moves = B.Tmp("Moves", ui);
            TextMeshProUGUI score = B.Tmp("Score", ui);
            // The three star images are kept in order so they can be handed to Board as star1 to
            // star3.
            Image[] stars = { B.AddUi<Image>("Star1", ui), B.AddUi<Image>("Star2", ui), B.AddUi<Image>("Star3", ui) };
            Slider starBar = B.AddUi<Slider>("Star Bar", ui);
            GameObject orderLeft = B.Ui("Goals Left", ui);
            TextMeshProUGUI orderLeftText = B.Tmp("Count", orderLeft);
            List<Toggle> toggles = new List<Toggle>();
            // These names must stay exact. BoosterUiManager.Start picks the saved count by
            // gameObject.name, so any other name would show no count.
            foreach (string name in new[] { "Hammer Booster", "Horizontal Booster", "Vertical Booster" })
            {
                GameObject boosterObj = B.Ui(name, ui);
                Toggle toggle = boosterObj.AddComponent<Toggle>();
                // isOn is set before the listeners are added further down, so this line does not
                // call BoosterManager.
                toggle.isOn = false;
                // The toggles list keeps the array order: Hammer, Horizontal, Vertical.
                toggles.Add(toggle);
                BoosterUiManager boosterUi = boosterObj.AddComponent<BoosterUiManager>();
                boosterUi.BuyItem = B.Ui("Buy", boosterObj);
                boosterUi.NumberBlock = B.Ui("Number", boosterObj);
                boosterUi.NumberText = B.Tmp("Count", boosterUi.NumberBlock);
            }

            // TargetManager is made before Board: its Start must run first.
            TargetManager targets = B.Go("Target Manager").AddComponent<TargetManager>();
            targets.orderLeftGroup = orderLeft;
            targets.orderLeftText = orderLeftText;
            // Three goal slots sit 3 units apart at y 5.75. That keeps them inside the camera's
            // ±5.4 width and 9.6 half-height.
            targets.orderPosition = new[] { new Vector2(-3f, 5.75f), new Vector2(0f, 5.75f), new Vector2(3f, 5.75f) };

            B.Go("Level Loader").AddComponent<LevelLoader>();
            B.Go("Effect Manager").AddComponent<EffectManager>();

            BoosterManager boosters = B.Go("Booster Manager").AddComponent<BoosterManager>();
            boosters.boosters = toggles;
            // Index 0 is Hammer, 1 is Horizontal and 2 is Vertical. Reordering the name array
            // above would send each toggle to the wrong handler.
            toggles[0].onValueChanged.AddListener(boosters.onHammerChange);
            toggles[1].onValueChanged.AddListener(boosters.onHorizontalChange);
            toggles[2].onValueChanged.AddListener(boosters.onVerticalChange);

            GameObject boardObj = B.Go("Board");
            // The tag is set before Board is added, as with the other tagged objects.
            boardObj.tag = "Board";
            Board board = boardObj.AddComponent<Board>();
            board.itemPrefab = Prefabs.ItemPrefab;
            board.tilePrefab = Prefabs.TilePrefab;
            board.cellPrefab = Prefabs.CellPrefab;
            board.hintController = boardObj.AddComponent<Hint>();
            board.combinationsController = boardObj.AddComponent<SpecialCombinations>();
            // SpecialCombinations sits on the board object and gets its board reference here,
            // right after it is added.
            board.combinationsController.board = board;
            // itemLayerMask takes the Transform of the Items child, not the GameObject.
            board.itemLayerMask = B.Go("Items", boardObj).transform;
            GameObject mask = B.Go("Mask", boardObj);
            mask.AddComponent<MeshFilter>();
            board.spriteMask = mask.AddComponent<SpriteMask>();
            board.moveText = moves;
            board.scoreText = score;
            // star1 to star3 take the images in the Star1, Star2, Star3 order built above.
            board.star1 = stars[0];
            board.star2 = stars[1];
            board.star3 = stars[2];
            board.starBar = starBar;
            // Six header background sprites are set, plus a single sprite for the active star.
            board.headerBackground = B.Sprites(6);
            board.activeStar = B.Sprite();
            // Hidden in the Inspector but kept in the scene data: the ease of the conveyor moves.
            board.conveyorEase = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        }
    }
}
