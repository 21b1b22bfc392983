// Part of the stand-in for the engine's player: the prefabs the game spawns by name from Pool Boss or
// loads from Resources, built as assets (inside Host.PrefabScope) with the components and wired
// fields their scripts read.
using System.Collections.Generic;
using DarkTonic.PoolBoss;
using Rainbow;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using dortatia;
using PT = Rainbow.PopupManager.PopupType;
using OT = Rainbow.PopupObjectType;

namespace EnginePlayer
{
    /// <summary>
    /// Builds every prefab the game spawns or loads, each on blank sprites, silent components and
    /// wired fields. Build runs six groups inside one Host.PrefabScope block. Objects the game
    /// spawns by name go to PoolBoss under their GameObject name; objects it loads by path go
    /// through Host.RegisterResource. Board parts are kept in static fields instead. Every button
    /// is wired through B.Btn, which checks by reflection that the target has a public method of
    /// that name (with an int parameter when an argument is given) and throws ArgumentException
    /// otherwise, so a renamed handler stops Build.
    /// </summary>
    static class Prefabs
    {
        /// <summary>
        /// Set by BoardParts and neither pooled nor registered, so other code reaches these three
        /// transforms only through these fields; they stay null until Build has run.
        /// </summary>
        public static Transform ItemPrefab, TilePrefab, CellPrefab;
        /// <summary>
        /// Six objects in footprint order, so index i holds "Hidden Item (i+1)".
        /// </summary>
        public static GameObject[] HiddenItems;

        /// <summary>
        /// An exception in any group leaves the later groups unbuilt; the using block still closes
        /// the prefab scope.
        /// </summary>
        public static void Build()
        {
            using (Host.PrefabScope())
            {
                BoardParts();
                Effects();
                Targets();
                Borders();
                RequestRows();
                Popups();
            }
        }

        /// <summary>
        /// The spawn key is the object's own name, so renaming the string passed to B.Go or B.Ui
        /// changes what the game must ask PoolBoss for.
        /// </summary>
        static void Pool(GameObject prefab)
        {
            PoolBoss.RegisterItem(prefab.name, prefab.transform);
        }

        static void BoardParts()
        {
            GameObject item = B.Go("Item");
            // The Item's renderer sits on the same object, not on a child.
            item.AddComponent<Item>().spriteRenderer = item.AddComponent<SpriteRenderer>();
            ItemPrefab = item.transform;

            GameObject tile = B.Go("Tile");
            Tile t = tile.AddComponent<Tile>();
            // Two child renderers, "Above" and "Below", rather than one on the Tile's own object.
            t.aboveSpriteRenderer = B.Renderer("Above", tile);
            t.belowSpriteRenderer = B.Renderer("Below", tile);
            TilePrefab = tile.transform;

            GameObject cell = B.Go("Cell");
            cell.AddComponent<Border>().portSpriteRenderer = B.Renderer("Port", cell);
            CellPrefab = cell.transform;

            // The hidden prizes under sugar ice, sized by their footprint (1x1 .. 2x3 cells).
            int[,] size = { { 1, 1 }, { 2, 1 }, { 1, 2 }, { 2, 2 }, { 3, 2 }, { 2, 3 } };
            // size[i, 0] is the sprite's height in cells and size[i, 1] its width, each cell 12
            // pixels (1.2 units at 10 pixels a unit). For i = 4, {3, 2} gives a sprite 24 pixels
            // wide and 36 tall, so 2.4 by 3.6 units.
            HiddenItems = new GameObject[6];
            for (int i = 0; i < 6; i++)
            {
                HiddenItems[i] = B.Go("Hidden Item " + (i + 1));
                HiddenItems[i].AddComponent<SpriteRenderer>().sprite = B.Sprite(12 * size[i, 1], 12 * size[i, 0]);
            }
        }

        static void Effects()
        {
            // Each of these effects is only a particle system, pooled under its name.
            foreach (string name in new[] { "Fruit Explosion", "Biscuit Explosion", "Mochi Explosion", "Lock Explosion", "Chocolate Explosion", "Sugar Explosion", "Honey Explosion", "Wrapped Explosion", "Confetti" })
            {
                GameObject fx = B.Go(name);
                fx.AddComponent<ParticleSystem>();
                Pool(fx);
            }

            GameObject fog = B.Go("Background Fog");
            fog.AddComponent<SpriteRenderer>().sprite = B.Sprite();
            Pool(fog);

            GameObject stripe = B.Go("Striped Line Effect");
            stripe.AddComponent<Animator>();
            Pool(stripe);

            GameObject rocketObj = B.Go("Rocket");
            Rocket rocket = rocketObj.AddComponent<Rocket>();
            rocket.spriteRenderer = rocketObj.AddComponent<SpriteRenderer>();
            // Both curves run straight from (0, 0) to (1, 1), so each easing returns the time it
            // is given unchanged.
            rocket.moveEasing = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
            rocket.scaleEasing = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
            Pool(rocketObj);

            // LightningBolt reads its LineRenderer in Awake, so the renderer comes first.
            GameObject bolt = B.Go("LightingBolt");
            bolt.AddComponent<LineRenderer>();
            // endLine is the transform of a child "End" renderer holding a blank 12 by 12 sprite.
            bolt.AddComponent<LightningBolt>().endLine = B.Renderer("End", bolt, B.Sprite()).transform;
            Pool(bolt);

            GameObject colorObj = B.Go("Special Color");
            // The wired particle system is on the same object as the script.
            colorObj.AddComponent<SpecialColor>().particleSystem = colorObj.AddComponent<ParticleSystem>();
            Pool(colorObj);

            GameObject fruitFly = B.Go("Fruit Fly");
            fruitFly.AddComponent<FruitFly>().particleSystem = fruitFly.AddComponent<ParticleSystem>();
            Pool(fruitFly);

            GameObject itemFlyObj = B.Go("Item Fly");
            ItemFly itemFly = itemFlyObj.AddComponent<ItemFly>();
            itemFly.spriteRenderer = itemFlyObj.AddComponent<SpriteRenderer>();
            // A blank sprite, so the field is never left null.
            itemFly.chocolateSprite = B.Sprite();
            Pool(itemFlyObj);

            GameObject small = B.Go("Small Hidden");
            // B.Parts gives every null public part field of SmallHidden a new child named after
            // that field.
            B.Parts(small.AddComponent<SmallHidden>());
            Pool(small);

            GameObject character = B.Go("Main Character");
            character.AddComponent<MainCharacter>().animator = character.AddComponent<Animator>();
            Pool(character);
        }

        /// <summary>The customers of Resources "Target/...", one per goal kind.</summary>
        static void Targets()
        {
            // The index becomes the Item.Type value, so this order fixes the mapping: Blue is 0
            // and Orange is 5, the same order as the B R P Y G O letters in the board display.
            string[] fruit = { "Blue", "Red", "Purple", "Yellow", "Green", "Orange" };
            for (int i = 0; i < fruit.Length; i++)
            {
                FruitTarget t = Target<FruitTarget>(fruit[i] + " Target", Targeter.Type.FRUIT, true);
                t.fruitType = (Item.Type)i;
            }
            // The bool sets the customer's multiple flag: true for fruit, honey, biscuit and milk,
            // false for chocolate, hidden and boss.
            Target<ChocolateTarget>("Chocolate Target", Targeter.Type.CHOCOLATE, false);
            Target<HiddenTarget>("Hidden Target", Targeter.Type.HIDDEN, false);
            Target<HoneyTarget>("Honey Target", Targeter.Type.HONEY, true);
            Target<BiscuitTarget>("Biscuit Target", Targeter.Type.BISCUIT, true);
            Target<MilkTarget>("Milk Target", Targeter.Type.MILK, true);
            BossTarget boss = Target<BossTarget>("Boss Target", Targeter.Type.BOSS, false);
            // One picture per piece type the boss can order.
            for (int i = 0; i < 6; i++) boss.spriteList.Add(B.Renderer("Order " + (i + 1), boss.gameObject));
        }

        /// <summary>
        /// Type and flag are set before B.Parts. Parts fills only null fields that hold engine
        /// objects, so fields set here stay as they are. The prefab is then registered under
        /// "Target/" plus its name, for example "Target/Blue Target".
        /// </summary>
        static T Target<T>(string name, Targeter.Type type, bool multiple) where T : Targeter
        {
            GameObject go = B.Go(name);
            T t = go.AddComponent<T>();
            t.targetType = type;
            t.multiple = multiple;
            B.Parts(t);
            Host.RegisterResource("Target/" + name, go);
            return t;
        }

        /// <summary>
        /// Two cell prefabs plus four corners times seven variants give 30 resources. Each is named
        /// like "BorderTopLeft3" and loaded as "Prefabs/Borders/BorderTopLeft3".
        /// </summary>
        static void Borders()
        {
            foreach (string name in new[] { "CellDark", "CellLight" })
            {
                GameObject cell = B.Go(name);
                cell.AddComponent<SpriteRenderer>().sprite = B.Sprite();
                Host.RegisterResource("Prefabs/Borders/" + name, cell);
            }
            foreach (string corner in new[] { "BorderBottomLeft", "BorderTopLeft", "BorderTopRight", "BorderBottomRight" })
            {
                for (int i = 0; i < 7; i++)
                {
                    GameObject border = B.Go(corner + i);
                    // 2 by 2 pixels, which is 0.2 units a side at 10 pixels a unit.
                    border.AddComponent<SpriteRenderer>().sprite = B.Sprite(2, 2);
                    Host.RegisterResource("Prefabs/Borders/" + border.name, border);
                }
            }
        }

        /// <summary>Rows of the menu bar's request list: a life sent to us, and a friend asking.</summary>
        static void RequestRows()
        {
            // The two rows share one layout and differ only in root name and button handler. Each
            // is registered under its bare name, not under a folder path.
            GameObject send = B.Ui("Send Request Ui");
            RequestUiManager sendRow = send.AddComponent<RequestUiManager>();
            sendRow.FromProfileImage = B.AddUi<RawImage>("Picture", send);
            // The button's click calls GetLifeOnClick on this row's own RequestUiManager.
            B.Btn("Get Life", send, sendRow, "GetLifeOnClick");
            Host.RegisterResource("Send Request Ui", send);

            GameObject ask = B.Ui("Ask Request UI");
            RequestUiManager askRow = ask.AddComponent<RequestUiManager>();
            askRow.FromProfileImage = B.AddUi<RawImage>("Picture", ask);
            B.Btn("Send Life", ask, askRow, "SendLifeOnClick");
            Host.RegisterResource("Ask Request UI", ask);
        }

        /// <summary>A popup's root with its script, whose Popup field gets the PopupManager on the child "Panel".</summary>
        static T Popup<T>(string name, PT type, OT objectType) where T : MonoBehaviour
        {
            // The root carries both the popup script and a "Background" child. The manager sits on
            // the "Panel" child, which is a sibling of Background.
            GameObject root = B.Ui(name);
            T popup = root.AddComponent<T>();
            PopupManager manager = B.AddUi<PopupManager>("Panel", root);
            // GetField(string) finds only public fields. If T has no public field named Popup,
            // GetField returns null and this line throws NullReferenceException.
            typeof(T).GetField("Popup").SetValue(popup, manager);
            manager.Type = type;
            manager.ObjectType = objectType;
            manager.Direction = PopupManager.MoveDirection.TopToBottom;
            // Manager and script point at each other: the script's Popup field holds the manager,
            // and the manager's Popup holds the root.
            manager.Popup = root;
            manager.Background = B.Ui("Background", root);
            // Every popup, including the ones that get no extra fields below, is pooled under its
            // name, for example "Win Popup".
            Pool(root);
            return popup;
        }

        /// <summary>
        /// Always the same order (order, chocolate, hidden, boss), so callers copy index 0 to 3
        /// into the matching fields.
        /// </summary>
        static GameObject[] Goals(GameObject root)
        {
            return new[] { B.Ui("Order Goal", root), B.Ui("Chocolate Goal", root), B.Ui("Hidden Goal", root), B.Ui("Boss Goal", root) };
        }

        /// <summary>
        /// Each popup's fields are filled with children made under that popup's root, so an
        /// instantiated copy points at its own children.
        /// </summary>
        static void Popups()
        {
            LevelTargetPopup levelTarget = Popup<LevelTargetPopup>("Level Target Popup", PT.DestroyPopup, OT.LevelTargetPopup);
            GameObject root = levelTarget.gameObject;
            levelTarget.LevelTextMeshPro = B.Tmp("Level", root);
            levelTarget.Star1 = B.Ui("Star1", root);
            levelTarget.Star2 = B.Ui("Star2", root);
            levelTarget.Star3 = B.Ui("Star3", root);
            levelTarget.FacebookFriends = B.Ui("Friends", root);
            // The field holds the Login button's GameObject, while the click still calls this
            // popup's FacebookLoginButtonOnClick.
            levelTarget.FacebookLoginButton = B.Btn("Login", root, levelTarget, "FacebookLoginButtonOnClick").gameObject;
            GameObject[] goals = Goals(root);
            levelTarget.OrderTarget = goals[0];
            levelTarget.ChocolateTarget = goals[1];
            levelTarget.HiddenTarget = goals[2];
            levelTarget.BossTarget = goals[3];
            B.Btn("Play", root, levelTarget, "PlayButtonOnClick");
            B.Btn("Close", root, levelTarget, "CloseButtonOnClick");

            TargetMessagePopup targetMessage = Popup<TargetMessagePopup>("Target Message Popup", PT.TargetMessagePopup, OT.TargetMessagePopup);
            goals = Goals(targetMessage.gameObject);
            targetMessage.OrderTarget = goals[0];
            targetMessage.ChocolateTarget = goals[1];
            targetMessage.HiddenTarget = goals[2];
            targetMessage.BossTarget = goals[3];

            // These two popups have only the root, Panel and Background made by Popup.
            Popup<WinMessagePopup>("Win Message Popup", PT.WinMessagePopup, OT.WinMessagePopup);
            Popup<NoMatchesPopup>("No Matches Popup", PT.NoMatchesPopup, OT.NoMatchesPopup);

            WinPopup win = Popup<WinPopup>("Win Popup", PT.WinPopup, OT.WinPopup);
            root = win.gameObject;
            win.LevelTextMeshPro = B.Tmp("Level", root);
            win.Star1 = B.Ui("Star1", root);
            win.Star2 = B.Ui("Star2", root);
            win.Star3 = B.Ui("Star3", root);
            win.TempScore = B.Tmp("Score", root);
            win.BestScore = B.Tmp("Best Score", root);
            win.CoinBonusTextMeshPro = B.Tmp("Coin Bonus", root);
            win.FacebookFriends = B.Ui("Friends", root);
            win.FacebookLoginButton = B.Btn("Login", root, win, "FacebookLoginButtonOnClick").gameObject;
            B.Btn("Next", root, win, "NextButtonOnClick");
            B.Btn("Share", root, win, "ShareButtonOnClick");
            B.Btn("Close", root, win, "CloseButtonOnClick");

            LosePopup lose = Popup<LosePopup>("Lose Popup", PT.LosePopup, OT.LosePopup);
            root = lose.gameObject;
            lose.LevelTextMeshPro = B.Tmp("Level", root);
            lose.Lives = new List<GameObject>();
            // Five life objects, named Life1 to Life5 in list order, so list index k is "Life"
            // plus k+1.
            for (int i = 1; i <= 5; i++) lose.Lives.Add(B.Ui("Life" + i, root));
            // Both texts keep their TextMeshPro component, but the fields store only the
            // GameObjects.
            lose.LostALifeText = B.Tmp("Lost A Life", root, "You lost a life").gameObject;
            lose.LifeUnlimitedText = B.Tmp("Unlimited Lives", root, "Unlimited lives").gameObject;
            lose.FacebookFriends = B.Ui("Friends", root);
            lose.FacebookLoginButton = B.Btn("Login", root, lose, "FacebookLoginButtonOnClick").gameObject;
            B.Btn("Replay", root, lose, "ReplayButtonOnClick");
            B.Btn("Close", root, lose, "CloseButtonOnClick");

            OutOfMovePopup outOfMove = Popup<OutOfMovePopup>("Out Of Move Popup", PT.OutOfMovePopup, OT.OutOfMovePopup);
            outOfMove.CoinAmount = B.Tmp("Coins", outOfMove.gameObject);
            B.Btn("Buy Moves", outOfMove.gameObject, outOfMove, "BuyMoveButtonOnClick");
            B.Btn("Close", outOfMove.gameObject, outOfMove, "CloseButtonOnClick");

            SettingPopup setting = Popup<SettingPopup>("Setting Popup", PT.DestroyPopup, OT.SettingPopup);
            root = setting.gameObject;
            // Each On/Off pair calls the same handler, so one method serves both states of sound,
            // and of music below.
            setting.SoundButton = B.Btn("Sound On", root, setting, "SoundButtonOnClick").gameObject;
            setting.SoundOffButton = B.Btn("Sound Off", root, setting, "SoundButtonOnClick").gameObject;
            setting.MusicButton = B.Btn("Music On", root, setting, "MusicButtonOnClick").gameObject;
            setting.MusicOffButton = B.Btn("Music Off", root, setting, "MusicButtonOnClick").gameObject;
            B.Btn("Rate", root, setting, "RateButtonOnClick");
            B.Btn("Home", root, setting, "HomeButtonOnClick");
            B.Btn("Replay", root, setting, "ReplayButtonOnClick");
            B.Btn("Close", root, setting, "CloseButtonOnClick");

            // Two popups with the same script and layout that differ only in name, so the game can
            // spawn either by name.
            foreach (string name in new[] { "Rate Popup", "Rate Auto Popup" })
            {
                RatePopup rate = Popup<RatePopup>(name, PT.RatePopup, OT.RatePopup);
                // n goes into the button's ClickCall, so "Rate 3" calls RateButtonOnClick(3).
                // BtnOn checks for an overload taking one int.
                for (int n = 1; n <= 5; n++) B.Btn("Rate " + n, rate.gameObject, rate, "RateButtonOnClick", n);
                B.Btn("Don't Show Again", rate.gameObject, rate, "DontShowAgainOnClick");
                B.Btn("Close", rate.gameObject, rate, "CloseButtonOnClick");
            }

            ShopPopup shop = Popup<ShopPopup>("Shop Popup", PT.DestroyPopup, OT.ShopPopup);
            // "Pack 1" to "Pack 6" call BuyButtonOnClick with 1 to 6.
            for (int n = 1; n <= 6; n++) B.Btn("Pack " + n, shop.gameObject, shop, "BuyButtonOnClick", n);
            B.Btn("Close", shop.gameObject, shop, "CloseButtonOnClick");

            Popup<PurchaseSuccessPopup>("Purchase Success Popup", PT.DestroyPopup, OT.PurchaseSuccessPopup);
            Popup<PurchaseFailedPopup>("Purchase Failed Popup", PT.DestroyPopup, OT.PurchaseFailedPopup);

            FirebaseSnapshotUiWarningPopup warning = Popup<FirebaseSnapshotUiWarningPopup>("Firebase Snapshot Ui Warning Popup", PT.FirebaseSnapshotUiWarningPopup, OT.FirebaseSnapshotUiWarningPopup);
            B.Btn("Load From Cloud", warning.gameObject, warning, "LoadFromCloudButtonOnClick");
            B.Btn("Load From Local", warning.gameObject, warning, "LoadFromLocalButtonOnClick");

            AskForLifePopup askForLife = Popup<AskForLifePopup>("Ask For Life Popup", PT.DestroyPopup, OT.AskForLifePopup);
            askForLife.RefillMessageTextMeshPro = B.Tmp("Message", askForLife.gameObject);
            B.Btn("Buy Life", askForLife.gameObject, askForLife, "BuyLifeButtonOnClick");
            B.Btn("Ask For Life", askForLife.gameObject, askForLife, "AskForLifeButtonOnClick");
            B.Btn("Close", askForLife.gameObject, askForLife, "CloseButtonOnClick");

            Popup<ConnectingFacebookPopup>("Connecting Facebook Popup", PT.DestroyPopup, OT.ConnectingFacebookPopup);
            Popup<ConnectingStorePopup>("Connecting Store Popup", PT.ConnectingStorePopup, OT.ConnectingStorePopup);

            ConnectSuccessPopup success = Popup<ConnectSuccessPopup>("Connect Success Popup", PT.ConnectSuccessPopup, OT.ConnectSuccessPopup);
            B.Btn("Close", success.gameObject, success, "CloseButtonOnClick");

            ConnectionFailedPopup failed = Popup<ConnectionFailedPopup>("Connection Failed Popup", PT.DestroyPopup, OT.ConnectionFailedPopup);
            B.Btn("Close", failed.gameObject, failed, "CloseButtonOnClick");

            DisconnectedPopup disconnected = Popup<DisconnectedPopup>("Disconnected Popup", PT.DestroyPopup, OT.DisconnectedPopup);
            B.Btn("Close", disconnected.gameObject, disconnected, "CloseButtonOnClick");

            // The two arrays are parallel: index i pairs a pool name with its PopupObjectType, so
            // both must keep the same order.
            string[] boosterNames = { "Single Booster Popup", "Horizontal Booster Popup", "Vertical Booster Popup" };
            OT[] boosterTypes = { OT.SingleBoosterPopup, OT.HorizontalBoosterPopup, OT.VerticalBoosterPopup };
            for (int i = 0; i < 3; i++)
            {
                BoosterPopup booster = Popup<BoosterPopup>(boosterNames[i], PT.DestroyPopup, boosterTypes[i]);
                booster.MyCoinTextMeshPro = B.Tmp("Coins", booster.gameObject);
                B.Btn("Buy", booster.gameObject, booster, "BuyButtonOnClick");
                B.Btn("Close", booster.gameObject, booster, "CloseButtonOnClick");
            }

            // Not a popup: the friends' scores shown inside the Level Target, Win and Lose popups.
            GameObject compareObj = B.Ui("Facebook Score Compare");
            // All four lists start empty and gain one entry per slot, so index k in each list
            // belongs to "Slot" plus k+1.
            FacebookScoreCompare compare = compareObj.AddComponent<FacebookScoreCompare>();
            compare.Slots = new List<GameObject>();
            compare.NameTextMeshPros = new List<TextMeshProUGUI>();
            compare.ScoreTextMeshPros = new List<TextMeshProUGUI>();
            compare.ProfilePictures = new List<RawImage>();
            for (int i = 1; i <= 3; i++)
            {
                GameObject slot = B.Ui("Slot" + i, compareObj);
                compare.Slots.Add(slot);
                compare.NameTextMeshPros.Add(B.Tmp("Name", slot));
                compare.ScoreTextMeshPros.Add(B.Tmp("Score", slot));
                compare.ProfilePictures.Add(B.AddUi<RawImage>("Picture", slot));
            }
            // Pooled like the popups, so the game spawns it by name.
            Pool(compareObj);
        }
    }
}
