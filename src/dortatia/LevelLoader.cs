/*
 * Builds the board description for the level that GameManager is playing. load reads a JSON text
 * asset from Resources and fills the tiles and items grids cell by cell from seven data layers. It
 * then creates the target objects and registers them with TargetManager. Helpers decode each layer
 * value: they OR Tile.Option flags into the cell's TileData and set its counters, and item values
 * become ItemData. Hidden tiles are gathered during the grid pass and expanded into multi-cell
 * footprints afterwards. Other scripts read the result through the getters, and getWeightData
 * parses the stored weight string when called, so load must run before any of them.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Rainbow;

namespace dortatia{
    public class LevelLoader : MonoBehaviour {
        /// <summary>
        /// One entry of the level's spawn weight table; after getWeightData, weight holds a running
        /// total rather than the entry's own weight.
        /// </summary>
        public class WeightData {
            public Item.Type type;
            public Item.Special special;
            public int weight;

            public WeightData(Item.Type type, Item.Special special, int weight) {
                this.type = type;
                this.special = special;
                this.weight = weight;
            }
        }
        /// <summary>
        /// Decoded per-cell state: options collects flags from every layer, and each counter stays
        /// 0 unless its layer's value fell in range. hiddenId holds the hidden type (1 to 6) after
        /// the grid pass, and markHiddenMap then rewrites it to a per-item sequence number.
        /// </summary>
        public class TileData {
            public Tile.Option options;
            public int frostingCounter;
            public int iceCounter;
            public int hiddenId;
            public int portCounter;
        }
        /// <summary>
        /// Item preset on a cell by the level file; type NONE means no item was set, and the cell
        /// is then not marked FIXED.
        /// </summary>
        public class ItemData {
            public Item.Type type = Item.Type.NONE;
            public Item.Special special;

            public ItemData(Item.Type type, Item.Special special) {
                this.type = type;
                this.special = special;
            }
        }
        /// <summary>
        /// Anchor cell of one hidden item and its type, which indexes HIDDEN_MAP from 1.
        /// </summary>
        public class HiddenData {
            public int r;
            public int c;
            public int hiddenType;

            public HiddenData(int r, int c, int hiddenType) {
                this.r = r;
                this.c = c;
                this.hiddenType = hiddenType;
            }
        }
        /// <summary>
        /// Prefab names under Resources/Target. A fruit entry's second number indexes
        /// FRUIT_TARGET_NAME, so it must be 0 to 5.
        /// </summary>
        private static readonly string[] FRUIT_TARGET_NAME = new string[] {"Blue Target", "Red Target", "Purple Target", "Yellow Target", "Green Target", "Orange Target"};
        private const string CHOCOLATE_TARGET_NAME = "Chocolate Target";
        private const string BISCUIT_TARGET_NAME = "Biscuit Target";
        private const string HONEY_TARGET_NAME = "Honey Target";
        private const string MILK_TARGET_NAME = "Milk Target";
        private const string BOSS_TARGET_NAME = "Boss Target";

    	/// <summary>
    	/// Positions of each layer in the file's layers array; load reads them by these fixed
    	/// indices, so the file must keep this order.
    	/// </summary>
    	private const int BACKGROUND_LAYER = 0;
    	private const int PORT_LAYER = 1;
    	private const int HIDDEN_LAYER = 2;
    	private const int ICE_LAYER = 3;
    	private const int TILE_LAYER = 4;
    	private const int ITEM_LAYER = 5;
    	private const int LOCK_LAYER = 6;

        /// <summary>
        /// Raw layer value ranges. Each range starts at an _ID and spans its _COUNTER values, and a
        /// value's offset from that start plus one becomes the cell counter. Item values are
        /// shifted down by TILE_COUNTER before decoding.
        /// </summary>
        private const int TILE_NONE_ID = 0;
        private const int TILE_NORMAL_ID = 1;
        private const int TILE_RANDOM_ID = 3;
        private const int TILE_THROWING_ID = 2;
        private const int TILE_FROSTING_ID = 27;
        private const int TILE_FROSTING_COUNTER = 6;
        private const int TILE_FROSTING_COW = 24;
        private const int TILE_ICE_ID = 4;
        private const int TILE_ICE_COUNTER = 6;
        private const int TILE_HIDDEN = 35;
        private const int TILE_HIDDEN_COUNTER = 6;
        private const int TILE_PORT_ID = 41;
        private const int TILE_PORT_COUNTER = 12;
        private const int TILE_COUNTER = 53;
        private const int ITEM_BOMB_IND = 42;
        private const int ITEM_BISCUIT = 46;
        private const int ITEM_BISCUIT_COUNTER = 4;
        /// <summary>
        /// Footprint of each hidden type as rows and columns, indexed by type minus 1; type 5
        /// covers 3 rows by 2 columns, so 6 cells.
        /// </summary>
        private static readonly Board.Vector2Board[] HIDDEN_MAP = new Board.Vector2Board[] {
    new Board.Vector2Board(1,1),new Board.Vector2Board(2,1), new Board.Vector2Board(1,2),
    new Board.Vector2Board(2,2), new Board.Vector2Board(3,2), new Board.Vector2Board(2,3)
    };
        private const int ITEM_BEE = 43;

        /// <summary>
        /// Singleton set by the first instance to wake.
        /// </summary>
        public static LevelLoader Instance = null;

    	/// <summary>
    	/// Anchors of hidden items, refilled on each load; getHiddenList hands out this same list.
    	/// </summary>
    	public List<HiddenData> hiddenList = new List<HiddenData> ();

        public int level;
    	public int rows;
    	public int cols;

        public int maxColor;
        public int moves;
    	public int score1Star;
    	public int score2Star;
    	public int score3Star;

    	/// <summary>
    	/// Sized to maxColors in Awake and zeroed by reset.
    	/// </summary>
    	public int[] colorWeight;
        /// <summary>
        /// Raw JSON text of the Weight property, kept until getWeightData parses it.
        /// </summary>
        private string weightStr = string.Empty;

        /// <summary>
        /// Both grids are allocated once at the configured maximum size, and a level uses only its
        /// first rows by cols cells. A level's width and height therefore must not exceed those
        /// maxima.
        /// </summary>
        public ItemData[,] items;
        public TileData[,] tiles;

        /// <summary>
        /// A later instance destroys its own GameObject, so Instance stays on the first.
        /// </summary>
        private void Awake () {
            if(Instance == null) {
                Instance = this;
            } else if(Instance != null) {
                Destroy(gameObject);
            }

            items = new ItemData[Configuration.Instance.maxRows, Configuration.Instance.maxCols];
            tiles = new TileData[Configuration.Instance.maxRows, Configuration.Instance.maxCols];
            colorWeight = new int[Configuration.Instance.maxColors];
        }

    	private void Start () {

        }

    	/// <summary>
    	/// Rebuilds all level state for GameManager's current level from the text asset at
    	/// Resources/Levels/ followed by the level number.
    	/// </summary>
    	public void load () {
            // reset clears targets left by the previous level before new ones are added below.
            reset();

            level = Rainbow.GameManager.Instance.PlayingLevel;
            String path = "Levels/" + Rainbow.GameManager.Instance.PlayingLevel;
    		// MiniJSON yields integers as long, hence the (int)(long) casts throughout.
    		var jsonTextFile = MiniJSON.Json.Deserialize (((TextAsset)Resources.Load (path, typeof(TextAsset))).text) as Dictionary<string,object>;

    		rows = (int)(long)jsonTextFile["height"];
    		cols = (int)(long)jsonTextFile["width"];
            moves = (int)(long)((Dictionary<string,object>)jsonTextFile["properties"])["Moves"];
    		score1Star = (int)(long)((Dictionary<string,object>)jsonTextFile["properties"])["ScoreStar1"];
    		score2Star = (int)(long)((Dictionary<string,object>)jsonTextFile["properties"])["ScoreStar2"];
    		score3Star = (int)(long)((Dictionary<string,object>)jsonTextFile["properties"])["ScoreStar3"];
            int randomSeed = (int)(long)((Dictionary<string,object>)jsonTextFile["properties"])["Randseed"];
            // A seed of 0 seeds from the current millisecond (0 to 999); any other seed makes
            // UnityEngine.Random repeat the same sequence each time this level loads.
            if (randomSeed == 0)
            {
                UnityEngine.Random.InitState(DateTime.Now.Millisecond);
            }
            else
            {
                UnityEngine.Random.InitState((int)(long)((Dictionary<string,object>)jsonTextFile["properties"])["Randseed"]);
            }
            weightStr = (string)((Dictionary<string,object>)jsonTextFile["properties"])["Weight"];

    		var layers		= (List<object>)jsonTextFile["layers"];
    		var background	= (List<object>)((Dictionary<string, object>)layers[BACKGROUND_LAYER])["data"];
    		var port	    = (List<object>)((Dictionary<string, object>)layers[PORT_LAYER])["data"];
    		var tile		= (List<object>)((Dictionary<string, object>)layers[TILE_LAYER])["data"];
    		var hidden		= (List<object>)((Dictionary<string, object>)layers[HIDDEN_LAYER])["data"];
    		var iceTile		= (List<object>)((Dictionary<string, object>)layers[ICE_LAYER])["data"];
    		var item		= (List<object>)((Dictionary<string, object>)layers[ITEM_LAYER])["data"];
    		var lockTile	= (List<object>)((Dictionary<string, object>)layers[LOCK_LAYER])["data"];

            hiddenList.Clear();

            // Board row 0 is the bottom row, while each layer's data runs row by row from the top,
            // so the row is flipped. With rows 9 and cols 9, cell (0,0) reads index 72 and cell
            // (8,0) reads index 0.
            for(int r = 0; r < rows; r++) {
                for(int c = 0; c < cols; c++) {
                    tiles[r,c] = new TileData();
                    int idx = (rows - r - 1) * cols + c;
        			// The background value sets the base option; the later layers only add flags
        			// and counters on top of it.
        			tiles[r,c].options |= getOptionFromBackgroundLayer((int)(long)background[idx]);
                    getOptionFromTileLayer((int)(long)tile[idx], tiles[r, c]);
                    getOptionFromHiddenLayer((int)(long)hidden[idx], tiles[r, c]);
                    getOptionFromIceLayer((int)(long)iceTile[idx], tiles[r, c]);
                    getOptionFromPortLayer((int)(long)port[idx], tiles[r, c]);
                    // Any nonzero lock value locks the cell.
                    if((long)lockTile[idx] != 0) {
                        tiles[r, c].options |= Tile.Option.LOCK;
                    }

                    // At this point only cells whose hidden-layer value was in range carry HIDDEN,
                    // so each entry is an item's anchor, with the type taken from hiddenId.
                    if(tiles[r, c].options.HasBitFlag(Tile.Option.HIDDEN)) {
                        hiddenList.Add(new HiddenData(r, c, tiles[r, c].hiddenId));
                    }

                    items[r, c] = getItemData((int)(long)item[idx]);
                    // A preset item fixes the cell.
                    if(items[r, c].type != Item.Type.NONE) {
                        tiles[r, c].options |= Tile.Option.FIXED;
                    }
                }
            }
            // Footprints are marked after the loop because they write into cells of later rows and
            // columns. Those cells' TileData would otherwise be replaced when the loop reached
            // them.
            loadHiddenItem();

            // Targets is a JSON string nested inside the JSON, so it is deserialized a second
            // time.
            loadTargets(MiniJSON.Json.Deserialize((string)((Dictionary<string, object>)jsonTextFile["properties"])["Targets"]) as List<object>);
    	}

        /// <summary>
        /// All hidden items share one HiddenTarget. It is registered with TargetManager, given each
        /// item's id and cell count, and then initialised once after the last item.
        /// </summary>
        private void loadHiddenItem () {
            if(hiddenList.Count > 0) {
                int hiddenType, hiddenId = 0;
                int hiddenR, hiddenC;
                // load hidden item to scene
                Transform t = ((GameObject)Instantiate(Resources.Load("Target/Hidden Target", typeof(GameObject)), Vector3.zero, Quaternion.identity)).transform;
                HiddenTarget ht = t.GetComponent<HiddenTarget>();
                ht.reset();

                TargetManager.Instance.addTarget(ht);
    		    for(int i = 0; i < hiddenList.Count; i++) {
                    hiddenR = hiddenList[i].r;
                    hiddenC = hiddenList[i].c;
                    hiddenType = tiles[hiddenR, hiddenC].hiddenId;
                    // Ids run from 1 in list order, and this id replaces the type in every
                    // footprint cell's hiddenId.
                    hiddenId = i + 1;
                    markHiddenMap(hiddenR, hiddenC, hiddenType, hiddenId);
                    // The cell count is the footprint area; type 2, with footprint (2,1), gives 2.
                    ht.addHiddenItem(hiddenId, HIDDEN_MAP[hiddenType - 1].r * HIDDEN_MAP[hiddenType - 1].c);
                }
                ht.initTarget();
            }
        }

        /// <summary>
        /// Marks rows r to r+rows-1 and columns c to c+cols-1, so the footprint extends upward and
        /// rightward from the anchor. hiddenType must be 1 to 6, and the footprint must stay inside
        /// the grid arrays.
        /// </summary>
        private void markHiddenMap(int r, int c, int hiddenType, int hiddenId) {
            for(int rMap = 0; rMap < HIDDEN_MAP[hiddenType - 1].r; rMap++) {
                for(int cMap = 0; cMap < HIDDEN_MAP[hiddenType - 1].c; cMap++) {
                    tiles[r + rMap, c + cMap].hiddenId = hiddenId;
                    tiles[r + rMap, c + cMap].options |= Tile.Option.HIDDEN;
                }
            }
        }

        public List<HiddenData> getHiddenList () {
            return hiddenList;
        }

        /// <summary>
        /// Offset in cells from the anchor to the footprint's centre, with x from columns and y
        /// from rows: type 5 (3 rows, 2 columns) gives (0.5, 1).
        /// </summary>
        public Vector2 getHiddenOffset (int hiddenType) {
            return new Vector2((HIDDEN_MAP[hiddenType - 1].c - 1), (HIDDEN_MAP[hiddenType - 1].r - 1)) * 0.5f;
        }

        /// <summary>
        /// Returns the array itself, so changes made by callers show up here.
        /// </summary>
        public int[] getColorWeight () {
            return colorWeight;
        }

    	public TileData getTileData(int r, int c) {
            return tiles[r,c];
        }

    	public ItemData getItemData(int r, int c) {
            return items[r,c];
        }

    	/// <summary>
    	/// Values outside the four known IDs fall back to NORMAL.
    	/// </summary>
    	private Tile.Option getOptionFromBackgroundLayer (int value) {
    		switch(value) {
    			case TILE_NONE_ID:
    				return Tile.Option.NONE;
    			case TILE_NORMAL_ID:
    				return Tile.Option.NORMAL;
    			case TILE_RANDOM_ID:
    				return Tile.Option.RANDOM;
    			case TILE_THROWING_ID:
    				return Tile.Option.THROWING;
    			default: 
    				return Tile.Option.NORMAL;
    		}
    	}

        /// <summary>
        /// Values 41 to 52 give port counters 1 to 12; 45, for example, gives 5.
        /// </summary>
        private void getOptionFromPortLayer(int value, TileData tile) {
            if((TILE_PORT_ID <= value) && (value < TILE_COUNTER)) {
                tile.options |= Tile.Option.PORT;
                tile.portCounter = value - TILE_PORT_ID + 1;
            }
        }

    	/// <summary>
    	/// Values 27 to 32 give frosting counters 1 to 6, and the separate TILE_FROSTING_COW value
    	/// gets 7, one above that range.
    	/// </summary>
    	private void getOptionFromTileLayer(int value, TileData tile) {
    		if(value >= TILE_FROSTING_ID && value < TILE_FROSTING_ID + TILE_FROSTING_COUNTER) {
                tile.options |= Tile.Option.FROSTING;
                tile.frostingCounter = value - TILE_FROSTING_ID + 1;
            } else if(value == TILE_FROSTING_COW) {
                tile.options |= Tile.Option.FROSTING;
                tile.frostingCounter = TILE_FROSTING_COUNTER + 1;
            }
    	}

        /// <summary>
        /// Values 35 to 40 set HIDDEN with hiddenId 1 to 6, the type later used to index
        /// HIDDEN_MAP.
        /// </summary>
        private void getOptionFromHiddenLayer(int value, TileData tile) {
            if((value >= TILE_HIDDEN) && (value < TILE_PORT_ID)) {
                tile.options |= Tile.Option.HIDDEN;
                tile.hiddenId = value - TILE_HIDDEN + 1;
            }
        }

    	/// <summary>
    	/// Values 4 to 9 give ice counters 1 to 6.
    	/// </summary>
    	private void getOptionFromIceLayer(int value, TileData tile) {
    		if(value >= TILE_ICE_ID && value < TILE_ICE_ID + TILE_ICE_COUNTER) {
                tile.options |= Tile.Option.ICE;
                tile.iceCounter = value - TILE_ICE_ID + 1;
            }
    	}	

    	/// <summary>
    	/// After TILE_COUNTER is subtracted, 0 to 41 encode seven specials per type, so 9 gives
    	/// type 1 and special 2. 42 is a bomb and 43 a bee, and 46 to 49 map to type values 10 to
    	/// 13 with NORMAL special. Any other value stays NONE.
    	/// </summary>
    	private ItemData getItemData (int value) {
    		ItemData tempItem = new ItemData(Item.Type.NONE, Item.Special.NORMAL);
            // Raw values below TILE_COUNTER belong to the tile ranges and carry no item.
            value -= TILE_COUNTER;
    		if(value < 0) {
    			// value is empty tile
    			return tempItem;
    		}

    		if(value < ITEM_BOMB_IND) {
    			tempItem.type = (Item.Type)(value / 7);
    			tempItem.special = (Item.Special)(value % 7);
    		} else if (value == ITEM_BOMB_IND) {
                tempItem.type = Item.Type.BOMB;
                tempItem.special = Item.Special.BOMB;
    		} else if (ITEM_BISCUIT <= value && value < (ITEM_BISCUIT + ITEM_BISCUIT_COUNTER)) {
    			tempItem.type = (Item.Type)(value - ITEM_BISCUIT + 10);
    		} else if (value == ITEM_BEE) {
    			tempItem.type = Item.Type.BEE;
    		}

    		return tempItem;
        }

        /// <summary>
        /// Each entry in the Weight JSON is [type counted from 1, special, weight]. Weights become
        /// running totals, so 3, 5 and 2 turn into 3, 8 and 10, and the last entry holds the sum of
        /// all weights.
        /// </summary>
        public List<WeightData> getWeightData () {
            List<WeightData> listWeight = new List<WeightData> ();
            var weightDataParse = (List<object>)MiniJSON.Json.Deserialize(weightStr);

    		for (int i= 0; i < weightDataParse.Count; i++) {
    			var weight = (List<object>)weightDataParse [i];
                listWeight.Add(
                    new WeightData((Item.Type)((int)(long)weight[0] - 1), 
                    (Item.Special)((int)(long)weight[1]), 
                    (int)(long)weight[2])
                );

    			if (i > 0) {
                    listWeight[i].weight += listWeight[i - 1].weight;
    			}
    		}

            return listWeight;
        }

        /// <summary>
        /// Each entry is a list whose first number is a Targeter.Type. Fruit entries are [type,
        /// name index, count], boss entries are [type, count, item types from 1...], and the others
        /// are [type, count]. Entries of any other type are skipped. Each target is instantiated
        /// from its prefab under Resources/Target and added to TargetManager after its init call.
        /// </summary>
        private void loadTargets (List<object> targets) {
            TargetManager tm = TargetManager.Instance;
            for (int i = 0; i < targets.Count; i++) {
                var targetList = (List<object>)targets[i];
                if((int)(long)targetList[0] == (int)Targeter.Type.FRUIT) {
                    Transform t = ((GameObject)Instantiate(Resources.Load("Target/" + FRUIT_TARGET_NAME[(int)(long)targetList[1]], typeof(GameObject)), Vector3.zero, Quaternion.identity)).transform;
                    FruitTarget tg = t.GetComponent<FruitTarget>();
                    tg.initWithCount((int)(long)targetList[2]);

                    tm.addTarget(tg);
                } else if((int)(long)targetList[0] == (int)Targeter.Type.CHOCOLATE) {
                    Transform t = ((GameObject)Instantiate(Resources.Load("Target/" + CHOCOLATE_TARGET_NAME, typeof(GameObject)), Vector3.zero, Quaternion.identity)).transform;
                    ChocolateTarget ct = t.GetComponent<ChocolateTarget>();
                    ct.initWithCount((int)(long)targetList[1]);

                    tm.addTarget(ct);
                } else if((int)(long)targetList[0] == (int)Targeter.Type.BOSS) {
                    Transform t = ((GameObject)Instantiate(Resources.Load("Target/" + BOSS_TARGET_NAME, typeof(GameObject)), Vector3.zero, Quaternion.identity)).transform;
                    BossTarget tg = t.GetComponent<BossTarget>();
                    List<Item.Type> types = new List<Item.Type>();
                    // Every number after the count is an item type stored from 1, so 1 becomes
                    // type 0.
                    for(int j = 2; j < targetList.Count; j++) {
                        types.Add((Item.Type)((int)(long)targetList[j] - 1));
                    }
                    tg.initWithCount((int)(long)targetList[1], types);

                    tm.addTarget(tg);
                } else if((int)(long)targetList[0] == (int)Targeter.Type.BISCUIT) {
                    Transform t = ((GameObject)Instantiate(Resources.Load("Target/" + BISCUIT_TARGET_NAME, typeof(GameObject)), Vector3.zero, Quaternion.identity)).transform;
                    BiscuitTarget tg = t.GetComponent<BiscuitTarget>();
                    tg.initWithCount((int)(long)targetList[1]);

                    tm.addTarget(tg);
                } else if((int)(long)targetList[0] == (int)Targeter.Type.HONEY) {
                    Transform t = ((GameObject)Instantiate(Resources.Load("Target/" + HONEY_TARGET_NAME, typeof(GameObject)), Vector3.zero, Quaternion.identity)).transform;
                    HoneyTarget tg = t.GetComponent<HoneyTarget>();
                    tg.initWithCount((int)(long)targetList[1]);

                    tm.addTarget(tg);
                } else if((int)(long)targetList[0] == (int)Targeter.Type.MILK) {
                    Transform t = ((GameObject)Instantiate(Resources.Load("Target/" + MILK_TARGET_NAME, typeof(GameObject)), Vector3.zero, Quaternion.identity)).transform;
                    MilkTarget tg = t.GetComponent<MilkTarget>();
                    tg.initWithCount((int)(long)targetList[1]);

                    tm.addTarget(tg);
                }
            }
        }

        /// <summary>
        /// Restores the grid size to the configured maxima and zeroes the colour weights. Clearing
        /// TargetManager keeps an earlier level's targets from piling up with those load creates.
        /// </summary>
        private void reset () {
            rows = Configuration.Instance.maxRows;
            cols = Configuration.Instance.maxCols;

            for(int i = 0; i < Configuration.Instance.maxColors; i++) {
                colorWeight[i] = 0;
            }

            TargetManager.Instance.clear();
        }
    }
}
