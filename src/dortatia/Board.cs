/*
 * Runs a match-three board in Unity. It loads a level into grids of tiles and items and turns
 * touch or mouse swipes into item swaps. It finds runs and 2x2 squares of one item type, crushes
 * them with scored, delayed effects, then refills columns by gravity and repeats until no match is
 * left. The shared `matches` grid carries state between these phases: the find methods write run
 * lengths and negative marks, and removeMatched and crush turn them into crush codes. The `state`
 * bit flags gate input and steer the end-of-turn branch in fillItems2, which picks another
 * cascade, a conveyor step, the win bonus, a loss, or hands control back to the player.
 */
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.PoolBoss;
using System.IO;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using Rainbow;
using TMPro;

namespace dortatia
{
	public class Board : MonoBehaviour
	{
		/// <summary>
		/// Grid coordinate with r as the row and c as the column. Equality compares both fields,
		/// and the == and != operators route through Equals.
		/// </summary>
		public struct Vector2Board
		{
			public int r;
			public int c;

			public Vector2Board(int r, int c)
			{
				this.r = r;
				this.c = c;
			}

			public bool Equals(Vector2Board rhs)
			{
                return r == rhs.r && c == rhs.c;
			}

			public static bool operator != (Vector2Board lhs, Vector2Board rhs)
			{
				return !lhs.Equals (rhs);
			}

			public static bool operator == (Vector2Board lhs, Vector2Board rhs)
			{
				return lhs.Equals (rhs);
			}

			/// <summary>
			/// Sentinel for "no cell". getNeedCrush returns it when nothing is left to target, it
			/// ends a conveyor chain, and findMatchesSquare passes it as the special position when
			/// a run has no special to form.
			/// </summary>
			public static Vector2Board outSide = new Vector2Board (-1, -1);
		}

		/// <summary>
		/// Orders items by ascending getEstimateDelay by subtracting the delays. For example,
		/// delays 100 and 40 give 60, so the item with delay 40 sorts first.
		/// </summary>
		private class ReverseComparer : IComparer<Item>
		{
			public int Compare(Item item1, Item item2) {
				return item1.getEstimateDelay() - item2.getEstimateDelay();
			}
		}

		/// <summary>
		/// Bit flags combined with | and cleared with &amp; ~. Several flags can be set at once,
		/// such as TOUCH_LOCK together with WINNING.
		/// </summary>
		public enum State
		{
			NONE			= 0,
			RUNNING			= 1,
			BUILDING_BOARD	= 1 << 1,
			PAUSED			= 1 << 2,
			TOUCH_LOCK		= 1 << 3,
			CONVEYORED 		= 1 << 4,
			WINNING			= 1 << 5,
			LOSSING			= 1 << 6,
			/// <summary>
			/// Mask tested by isLock. Any one of building, paused or touch-locked blocks input and
			/// the hint timer, while RUNNING, CONVEYORED, WINNING and LOSSING do not.
			/// </summary>
			LOCKED			= BUILDING_BOARD | PAUSED | TOUCH_LOCK,
		}
	
		/// <summary>
		/// Set by the first Board to wake. The static helpers such as transformBoardWorld read its
		/// transform through this field.
		/// </summary>
		public static   Board		Instance = null;
		public          List<LevelLoader.WeightData> weightList;

		/// <summary>
		/// Sized to the configured maximum in Start. Only the range [0, rows) x [0, cols) of the
		/// loaded level is used, and row 0 is the lowest row because local y grows with r.
		/// </summary>
		public 			Item[,] 	items;
		public			Tile[,]		tiles;
		/// <summary>
		/// Per column, the highest row that is not a throwing tile. New items spawn there during
		/// refill.
		/// </summary>
		private			int[] 		topIdx;

		public			Transform 	itemPrefab;
		public 			Transform 	tilePrefab;
		public 			Transform 	cellPrefab;

		public			SpecialCombinations combinationsController = null;
		public			Hint		hintController = null;
		public			TextMeshProUGUI moveText;
		public			TextMeshProUGUI scoreText;
		public			SpriteMask	spriteMask;

		public 			Image		star1;
		public 			Image		star2;
		public 			Image		star3;
		public 			Slider		starBar;
		public			Sprite[]	headerBackground;
		public			Sprite		activeStar;
		private 		int 		currentStar;

		public			Transform	itemLayerMask;

		[HideInInspector]
		public			AnimationCurve conveyorEase;

		private static 	readonly int[] 	topNeighbour 		= { 0, -1, 1 };
		/// <summary>
		/// The four orthogonal offsets (up, left, down, right) that a direct crush uses to hit the
		/// cells beside it.
		/// </summary>
		private static 	readonly Vector2Board[]	neighbour 		= { new Vector2Board(1, 0), new Vector2Board(0, -1), new Vector2Board( -1,  0), new Vector2Board( 0,  1) };
		/// <summary>
		/// Indexed by a tile's port counter to give the offset of the next cell on a conveyor.
		/// Index 0 is outSide, so a conveyor tile whose counter is 0 ends the chain in
		/// buildConveyor.
		/// </summary>
		private readonly Vector2Board[] CONVEYOR_NEXT =
		{
			Vector2Board.outSide,
			new Vector2Board( 0,  1),
			new Vector2Board( 1,  0),
			new Vector2Board( 0, -1),
			new Vector2Board( 1,  0),
			new Vector2Board(-1,  0),
			new Vector2Board( 0, -1),
			new Vector2Board( 0,  1),
			new Vector2Board(-1,  0),
			new Vector2Board( 0,  1),
			new Vector2Board(-1,  0),
			new Vector2Board( 0, -1),
			new Vector2Board( 1,  0),
		};

		private Transform			myTransform;
		private Camera				mainCamera;

		public 			State		state;
		public          int         rows;
		public          int         cols;
		private         int         maxColor;
		private			int			maxWeight;

		public			int 		moves;
		public			int			score;
		public 			int			comboCounter;

		/// <summary>
		/// The touch currently driving a swipe, or UNKNOW_TOUCH_ID when none. Mouse input uses
		/// MOUSE_FINGER_ID so it goes through the same path.
		/// </summary>
		public			int			fingerId = UNKNOW_TOUCH_ID;
		/// <summary>
		/// Seconds of idle, unlocked play. Any touch resets it to 0, and showHint fires when it
		/// reaches MAX_HINT_TIME.
		/// </summary>
		private			float		hintTime;

		public			string		usedBooster;
		private 		int			boughtMove;
		private 		int			moveLeft;
		private			int			playCounter;

		private         int         crushedCount;
		private			Vector2Board			touchStart;
		private			Vector2Board			touchEnd;
		private			Vector2						touchStartPoint;

		/// <summary>
		/// Candidate cells for a SQUARED rocket. Cells whose tile or item is a current target go in
		/// the first list; other crushable, unmarked cells go in the second. Both are rebuilt on
		/// every resetMatches.
		/// </summary>
		private List<Vector2Board>					needCrushList 				= new List<Vector2Board>();
		private List<Vector2Board>					normalCrushList 			= new List<Vector2Board>();

		/// <summary>
		/// Each inner list is one conveyor chain in travel order, built once per level by
		/// loadConveyorList.
		/// </summary>
		private List<List<Vector2Board>>			conveyorList 				= new List<List<Vector2Board>>();
		/// <summary>
		/// Keyed by 1-based load order from loadHiddenItem. crushHiddenItem removes an entry as
		/// soon as its animation starts.
		/// </summary>
		public	Dictionary<int, GameObject>			hiddenItems					= new Dictionary<int, GameObject>();

		private const					float		MAX_HINT_TIME				= 5f;
		private	const					float 		MAX_BOARD_HEIGHT			= 9.4f;
		private const					float       ITEM_WIDTH                  = 1.16f;
		private const					float       ITEM_HEIGHT                 = 1.16f;
		private const					float       BORDER_WIDTH                = 0.18f;
		/// <summary>
		/// Used as an offset and a marker in the `matches` grid. A value at or above it means
		/// "crush indirectly with delay value - MAX_MATCHES". buildConveyor also uses it as a
		/// visited mark.
		/// </summary>
		private	const					int			MAX_MATCHES					= 64;
		/// <summary>
		/// crush writes these codes into `matches` so that a cell reached again through a special
		/// or a neighbour is skipped. They are only tested exactly, after the find methods have
		/// left every cell at 0 or below.
		/// </summary>
		private	const					int			DIRECT_CRUSH				= 1;
		private	const					int			INDIRECT_CRUSH				= 2;
		private const					int         UNKNOW_TOUCH_ID             = -1;
		private	const					int			MOUSE_FINGER_ID				= 10;
		/// <summary>
		/// A swipe registers once the pointer has moved half an item width in world units along
		/// either axis.
		/// </summary>
		private	const					float		TOUCH_THRESHOLD				= ITEM_WIDTH / 2;
		/// <summary>
		/// Also used as a sentinel: -1 for "no special cell" in the find methods and as
		/// markMatched's default delay, which turns a cell into a direct-crush mark.
		/// </summary>
		private const 					int			INFINITE_TIME				= -1;
		private const 					int			BONUS_PACKAGE				= 10;
		private	const 					int			POINT_PER_COMBO				= 20;

		/// <summary>
		/// Longest crush animation in milliseconds seen since the last refill. fillItems2 waits
		/// this long before items fall, then resets it to 0.
		/// </summary>
		private			int		maxCrushingTime;
		private			Rect	maxRect;
		private			Rect	boardRect;
		private         float	boardScale;			
		/// <summary>
		/// Per-cell working state. 0 means untouched; a positive value below MAX_MATCHES is a
		/// vertical run length from findMatches; a negative value is a direct-crush mark whose
		/// magnitude is the delay; MAX_MATCHES plus n queues an indirect crush at delay n.
		/// </summary>
		private			int[,]	matches;

		/// <summary>
		/// Keeps the first Board as Instance and destroys the GameObject of any later one.
		/// </summary>
		void Awake ()
		{
			if (Instance == null)
			{
				Instance = this;
			} 
			else if (Instance != null)
			{
				Destroy (gameObject);
			}
		}
        
		/// <summary>
		/// Caps the frame rate and locks touch until loadLevel's delayed unlock. It allocates the
		/// grids at maximum size, so levels of any size up to the configured limit reuse them.
		/// </summary>
		void Start ()
		{
			QualitySettings.vSyncCount = 0;
			Application.targetFrameRate = 60;

			lockTouch ();
			myTransform = transform;
			mainCamera 	= Camera.main;

			items       = new Item[Configuration.Instance.maxRows, Configuration.Instance.maxCols];
			tiles       = new Tile[Configuration.Instance.maxRows, Configuration.Instance.maxCols];
			topIdx      = new int[Configuration.Instance.maxCols];
			matches     = new int[Configuration.Instance.maxRows, Configuration.Instance.maxCols];
			maxColor    = Configuration.Instance.maxColors;
			DOTween.defaultEaseType = Ease.Linear;
			hintTime 	= 0;

			SpriteRenderer bgSprite = GameObject.Find ("Backdrop/Board").GetComponent<SpriteRenderer> ();
			// The usable area is the camera's view width minus a margin, and the backdrop sprite's
			// height minus a margin, centred on the sprite. scaleBoardToFit fits the board into
			// this rectangle.
			float orthorgraphicWidth = Camera.main.orthographicSize * Screen.width / Screen.height * 2 - 0.8f;
			float orthorgraphicHeight = bgSprite.bounds.size.y - 4.42f;
			maxRect = new Rect(bgSprite.bounds.center - new Vector3(orthorgraphicWidth / 2, orthorgraphicHeight / 2, 0f), new Vector2(orthorgraphicWidth, bgSprite.bounds.size.y - 4.42f));

			GameObject header = GameObject.Find ("Backdrop/Header");
			// The header sprite is picked by using the level type's enum value as an index, so
			// headerBackground needs one entry per level type.
			header.GetComponent<SpriteRenderer> ().sprite = headerBackground [(int)Rainbow.GameManager.Instance.PlayingLevelType];

			onWindowsResize ();

			loadLevel ();

			ShowTargetMessagePopup();
		}

		void onWindowsResize ()
		{
			// Keeps a 1920-unit-tall overlay and sets its width from the screen aspect, capped at
			// 1440. For example, a 9:16 screen gives 1080.
			float width = Mathf.Min (1440.0f, 1920.0f * Screen.width / Screen.height);
			var ovGameObj = GameObject.Find ("Game UI/Screen Overlay");
			if (ovGameObj)
			{
				ovGameObj.GetComponent<RectTransform>().sizeDelta = new Vector2(width, 1920f);
			}
		}

		/// <summary>
		/// Turns one pointer event into either a booster use or a swipe. A swipe is tracked from
		/// its first cell until movement passes TOUCH_THRESHOLD. Only one finger is tracked at a
		/// time, and other fingers are ignored while fingerId is set.
		/// </summary>
		void handleTouch (int touchId, Vector2 touchPoint, TouchPhase touchPhase)
		{
			// Any touch resets the hint timer and hides the hint, even while the board is locked.
			hintTime = 0;
			hintController.hideHint ();
			if (isLock())
			{
				return;
			}

			if (fingerId == UNKNOW_TOUCH_ID && (touchPhase == TouchPhase.Began || touchPhase == TouchPhase.Moved))
			{
				Vector2 touchPos = mainCamera.ScreenToWorldPoint(touchPoint);
				Vector2Board p = transformBoardSpace (myTransform.InverseTransformPoint(touchPos));

				// An active booster takes a tap on any board cell. It clears the marks, lets the
				// booster mark cells, then runs the normal crush pipeline with a fresh combo
				// count.
				if (isInBoard(p.r, p.c) && BoosterManager.Instance.isActiveBooster ())
				{
					lockTouch ();
					resetMatches();
					BoosterManager.Instance.doBooster (p.r, p.c);
					comboCounter = 1;
					removeMatched();
				}
				else if (canMoveItem (p.r, p.c))
				{
					// A swipe can only start on a movable item; the start cell and world point are
					// kept for the delta checks below.
					fingerId = touchId;
					touchStart = p;
					touchStartPoint = touchPos;
				}
			}
			else if (fingerId == touchId)
			{
				// delta is start minus current, so a positive x means the pointer moved left and a
				// positive y means it moved down.
				Vector2 delta = touchStartPoint - (Vector2)mainCamera.ScreenToWorldPoint(touchPoint);

				if ( Mathf.Abs(delta.x) > TOUCH_THRESHOLD || Mathf.Abs(delta.y) > TOUCH_THRESHOLD)
				{
					touchEnd = touchStart;
					// The larger axis picks the neighbour. For example, delta (0.7, 0.2) moves one
					// column left, since 0.7 exceeds both the threshold (0.58) and |0.2|.
					if (Mathf.Abs (delta.x) > Mathf.Abs (delta.y))
					{
						touchEnd.c = delta.x > 0 ? touchStart.c - 1 : touchStart.c + 1;
					}
					else
					{
						touchEnd.r = delta.y > 0 ? touchStart.r - 1 : touchStart.r + 1;
					}

					// If the target cell cannot move, the finger stays tracked, so the player can
					// still drag in another direction.
					if (canMoveItem (touchEnd.r, touchEnd.c))
					{
						fingerId = UNKNOW_TOUCH_ID;
						swipeItem (touchStart, touchEnd);
					}
				}

				// Releasing or cancelling always frees the tracked finger, whether or not a swap
				// happened.
				if (touchPhase == TouchPhase.Ended || touchPhase == TouchPhase.Canceled)
				{
					fingerId = UNKNOW_TOUCH_ID;
				}
			}
		}

		/// <summary>
		/// Routes input each frame. On devices with touch support every active touch goes to
		/// handleTouch; otherwise the left mouse button acts as a single finger. It then advances
		/// the hint timer while unlocked.
		/// </summary>
		void Update ()
		{
			if (Input.touchSupported)
			{
				if (Input.touchCount > 0)
				{
					for (int i = 0; i < Input.touchCount; ++i)
					{
						Touch touch = Input.GetTouch(i);
						handleTouch(touch.fingerId, touch.position, touch.phase);
					}
				}
			}
			else
			{
				// Button down comes before held in this chain, so the first frame is reported as
				// Began and later frames as Moved.
				if (Input.GetMouseButtonDown(0))
				{
					handleTouch(MOUSE_FINGER_ID, Input.mousePosition, TouchPhase.Began);
				}
				else if (Input.GetMouseButtonUp(0))
				{
					handleTouch(MOUSE_FINGER_ID, Input.mousePosition, TouchPhase.Ended);
				}
				else if (Input.GetMouseButton(0))
				{
					handleTouch(MOUSE_FINGER_ID, Input.mousePosition, TouchPhase.Moved);
				}
			}

			if (!isLock())
			{
				hintTime += Time.deltaTime;
				if (hintTime >= MAX_HINT_TIME)
				{
					hintTime = 0;
					hintController.showHint();
				}
			}
		}

		/// <summary>
		/// Centre of cell (r, c) in the board's local space. For example, (2, 3) gives (4.06, 2.9)
		/// with 1.16-unit cells.
		/// </summary>
		public static Vector2 transformBoardPoint(int r, int c)
		{
			return new Vector2(ITEM_WIDTH * (c + 0.5f), ITEM_HEIGHT * (r + 0.5f));
		}

		/// <summary>
		/// Same centre converted to world space through Instance's transform, so it follows the
		/// scale and position set by scaleBoardToFit.
		/// </summary>
		public static Vector2 transformBoardWorld(int r, int c)
		{
			return Instance.myTransform.TransformPoint(transformBoardPoint(r, c));
		}

		public static Vector2Board transformBoardSpace(Vector2 p)
		{
			// Casting to int truncates toward zero, so negative coordinates are shifted down by
			// one first. For example, x = -0.3 gives -1.26, which becomes column -1 rather than 0,
			// and isInBoard rejects it.
			float fr = p.y >= 0 ? p.y / ITEM_HEIGHT : p.y / ITEM_HEIGHT - 1;
			float fc = p.x >= 0 ? p.x / ITEM_WIDTH  : p.x / ITEM_WIDTH - 1;

			return new Vector2Board((int)fr, (int)fc);
		}

		public bool isInBoard (int r, int c)
		{
			return 0 <= r && r < rows && 0 <= c && c < cols;
		}

		private	bool isInCol (int c)
		{
			return 0 <= c && c < cols;
		}

		private bool isInRow (int r)
		{
			return 0 <= r && r < rows;
		}

		/// <summary>
		/// Adds a signed amount to moves and refreshes the label. updateMove(0) only redraws.
		/// </summary>
		private void updateMove (int number)
		{
			moves 		+= number;
			moveText.SetText (moves.ToString());
		}

		/// <summary>
		/// Adds points and maps the score onto the progress bar piecewise. 0 to 30% covers up to
		/// star 1, 30 to 60% up to star 2, 60 to 90% up to star 3, and beyond that 90% plus the
		/// overshoot as a fraction of star 3.
		/// </summary>
		private void updateScore (int number)
		{
			score 		+= number;
			scoreText.SetText (score.ToString ());

			// For example, with star thresholds 1000 / 2000 / 3000, a score of 1500 gives (500 /
			// 1000) * 0.3 + 0.3 = 0.45, and a score of 500 gives 0.15.
			float barPercent = 0;
			int score1Star = LevelLoader.Instance.score1Star;
			int score2Star = LevelLoader.Instance.score2Star;
			int score3Star = LevelLoader.Instance.score3Star;
			if (score > score3Star)
			{
				barPercent = (1f * score - score3Star) / score3Star + 0.90f;
			}
			else if (score > score2Star)
			{
				barPercent = (1f * score - score2Star) / (score3Star - score2Star) * 0.3f + 0.60f;
			}
			else if (score > score1Star)
			{
				barPercent = (1f * score - score1Star) / (score2Star - score1Star) * 0.3f + 0.30f;
			}

			if (score <= score1Star)
			{
				barPercent = (1f * score) / score1Star * 0.3f;
			}

			// Each star image switches to the active sprite once its threshold is reached.
			if (score >= score1Star && currentStar < 1)
			{
				currentStar = 1;
				star1.sprite = activeStar;
			}
			
			if (score >= score2Star && currentStar < 2)
			{
				star2.sprite = activeStar;
			}
			
			if (score >= score3Star && currentStar < 3) 
			{
				star3.sprite = activeStar;
			}

			// Any running slider tween is killed first so that only the newest target value drives
			// the bar.
			if (DOTween.IsTweening(starBar))
			{
				starBar.DOKill(false);
			}

			starBar.DOValue(barPercent, 0.5f);
		}

		/// <summary>
		/// Builds a level from LevelLoader in a fixed order. It clears the old board, reads the
		/// sizes and counters, and creates tiles, items, hidden items and conveyors. Then it
		/// computes spawn rows, builds the mask, scales the board, sets the fill flags and fills
		/// the empty cells. Touch stays locked until the delayed unlock.
		/// </summary>
		private void loadLevel ()
		{
			// Runs before rows and cols are replaced, and resetBoard walks the full configured
			// capacity, so cells left from a larger previous level are cleared too.
			resetBoard ();

			state = State.NONE;

			lockTouch ();

			LevelLoader loader = LevelLoader.Instance;

			loader.load ();

			rows = loader.rows;
			cols = loader.cols;
			weightList = loader.getWeightData();
			moves = loader.moves;
			score = 0;
			currentStar  = 0;
			starBar.value = 0;
			comboCounter = 1;
			usedBooster = string.Empty;
			boughtMove = 0;
			moveLeft = 0;

			updateMove (0);
			updateScore (0);

			// Conveyors are read from tile ports and borders from tile kinds, so tiles have to
			// exist first.
			loadTilesAndItems();
			loadHiddenItem();
			loadConveyorList();
			drawBorder ();

			// Scans each column down from the top row past throwing tiles. For example, with 9
			// rows and the top two throwing, topIdx is 6. The scan stops at row 0 even when that
			// tile is throwing.
			for (int j = 0; j < cols; j++) {
				int i = rows - 1;
				for (; i > 0 && tiles[i, j].isThrowing(); i--) {
				}
				topIdx[j] = i;
			}

			// rebuildTile and fillBoard come after topIdx is set and after the board is scaled, so
			// spawned items use the final world positions.
			createMeshMask ();
			scaleBoardToFit ();
			rebuildTile ();
			fillBoard ();
			TargetManager.Instance.processTargets (moves);

			// A per-level play count kept in PlayerPrefs under a key built from the level number.
			// It is reported by gameOver.
			playCounter = PlayerPrefs.GetInt("WM.PlayCounter.Level." + Rainbow.GameManager.Instance.PlayingLevel, 0) + 1;
			PlayerPrefs.SetInt("WM.PlayCounter.Level." + Rainbow.GameManager.Instance.PlayingLevel, playCounter);
			// Invoke finds the method by its name string, so renaming unlockTouch silently breaks
			// the unlock.
			this.Invoke("unlockTouch", 3.5f);

		}

		void loadHiddenItem ()
		{
			List<LevelLoader.HiddenData> hiddenList = LevelLoader.Instance.getHiddenList();
			if (hiddenList.Count > 0)
			{
				for (int i = 0; i < hiddenList.Count; i++)
				{
					// Offsets come in cell units and are scaled to local units. Hidden types are
					// 1-based, hence the -1 when indexing the prefab array.
					Vector2 offset = LevelLoader.Instance.getHiddenOffset(hiddenList[i].hiddenType);
					offset.x = offset.x * ITEM_WIDTH;
					offset.y = offset.y * ITEM_HEIGHT;
					GameObject hiddenItem = Instantiate(Configuration.Instance.hiddenItems[hiddenList[i].hiddenType - 1],
						transformBoardPoint (hiddenList[i].r, hiddenList[i].c) + offset,
						Quaternion.identity,
						myTransform);
					// Keys are 1-based load indices. A duplicate key would make Dictionary.Add
					// throw, but resetting the indices per load is not handled here.
					hiddenItems.Add(i + 1, hiddenItem);
				}
			}
		}

		void loadTilesAndItems ()
		{
			for (int i = 0; i < rows; i++)
			{
				for (int j = 0; j < cols; j++)
				{
					Transform tileObj = Instantiate(tilePrefab, transformBoardPoint (i, j), Quaternion.identity, myTransform);
					tiles[i, j] = tileObj.GetComponent<Tile>();
					tiles[i, j].initWithOptions (LevelLoader.Instance.getTileData(i, j));

					LevelLoader.ItemData itemData = LevelLoader.Instance.getItemData(i, j);
					// Items placed by the level data make their tile fixed, so fillBoard keeps
					// them and only cancels their specials instead of re-rolling them.
					if (itemData.type != Item.Type.NONE)
					{
						randomItem (i, j, itemData);
						tiles[i, j].setFixedOption();
					}
				}
			}
		}

		void loadConveyorList ()
		{
			// resetMatches zeroes the grid so it can serve as the visited set for chain building.
			resetMatches();
			conveyorList.Clear();
			for (int i = 0; i < rows; i++)
			{
				for (int j = 0; j < cols; j++)
				{
					// Each unvisited tile with a port counter starts a new chain. Cells already
					// reached by an earlier chain are skipped.
					if (matches[i, j] == 0 && tiles[i, j].getPortCounter() > 0)
					{
						List<Vector2Board> conveyor = new List<Vector2Board>();
						buildConveyor(i, j, conveyor);
						conveyorList.Add (conveyor);
					}
				}
			}
		}


		/// <summary>
		/// Follows CONVEYOR_NEXT from a cell and appends cells until it comes back to a visited
		/// one, which closes the loop. The next cell is read without a bounds check, so a level's
		/// port layout has to keep each offset inside the grid.
		/// </summary>
		void buildConveyor (int r, int c, List<Vector2Board> conveyor)
		{
			// Marks the cell visited with MAX_MATCHES before following it, which stops the
			// recursion when the chain returns to its start.
			matches[r, c] = MAX_MATCHES;
			conveyor.Add (new Vector2Board(r, c));
			Vector2Board next = CONVEYOR_NEXT[tiles[r, c].getPortCounter()];

			if (next != Vector2Board.outSide)
			{
				r += next.r;
				c += next.c;

				if (matches[r, c] == 0)
				{
					buildConveyor(r, c, conveyor);
				}
			}
			else
			{
				Debug.LogError("You build error level!!!");
			}
		}

		void drawBorder ()
		{
			for (int i = 0; i < rows; i++)
			{
				for (int j = 0; j < cols; j++)
				{
					if (tiles[i, j].isThrowing() || tiles[i, j].isNone())
					{
						continue;
					}

					Transform borderTransform = Instantiate(cellPrefab, transformBoardPoint (i, j), Quaternion.identity, myTransform);
					Border border = borderTransform.GetComponent<Border>();
					// Draws a border cell on every playable tile. (i + j) % 2 gives the border a
					// checkerboard parity.
					border.draw(i, j, (i + j) % 2);
				}
			}
		}

		/// <summary>
		/// Chooses one uniform scale, limited by whichever axis is tighter, then centres the scaled
		/// board inside maxRect.
		/// </summary>
		private void scaleBoardToFit()
		{
			float boardWidth 	= cols * ITEM_WIDTH;
			float boardHeight 	= rows * ITEM_HEIGHT;

			// For example, 9 x 9 cells span 10.44 x 10.44. With maxRect 8 x 10 the board's aspect
			// (1.0) beats 0.8, so the scale is 8 / 10.44, about 0.77.
			if (boardWidth / boardHeight > maxRect.width / maxRect.height)
			{
				boardScale = maxRect.width / boardWidth;
			}
			else
			{
				boardScale = maxRect.height / boardHeight;
			}

			boardWidth 	*= boardScale;
			boardHeight 	*= boardScale;
			boardRect		= new Rect(maxRect.position, new Vector2(boardWidth, boardHeight));

			myTransform.localScale = new Vector3(boardScale, boardScale, boardScale);
			myTransform.position   = maxRect.position + new Vector2(maxRect.width - boardWidth, maxRect.height - boardHeight) * 0.5f;
		}		

		/// <summary>
		/// Paints a mask texture at 100 texels per unit. Throwing cells are opaque white and all
		/// others are transparent white. The PNG is saved one folder above the data path and the
		/// texture is handed to the sprite mask.
		/// </summary>
		public void createTextureMask ()
		{
			int tileWidth 	= Mathf.FloorToInt (ITEM_WIDTH * 100);
			int tileHeight 	= Mathf.FloorToInt (ITEM_HEIGHT * 100);
			int textWidth 	= cols * tileWidth;
			int textHeight 	= rows * tileHeight;

			Texture2D tex = new Texture2D(textWidth, textHeight, TextureFormat.ARGB32, false);
			Color[] colorMap = tex.GetPixels();

			for (int r = 0; r < rows; r++)
			{
				for (int c = 0; c < cols; c++)
				{
					// Texel rows run from the bottom, matching r; each cell is a tileWidth x
					// tileHeight block inside the row-major colour array.
					if (!tiles[r, c].isThrowing())
					{
						for (int j = 0; j < tileHeight; j++)
						{
							for (int i = 0; i < tileWidth; i++)
							{
								colorMap[textWidth * (r * tileHeight + j) + c * tileWidth + i] = new Color32(255,255,255,0);
							}
						}
						continue;
					}

					for (int j = 0; j < tileHeight; j++)
					{
						for (int i = 0; i < tileWidth; i++)
						{
							colorMap[textWidth * (r * tileHeight + j) + c * tileWidth + i] = Color.white;
						}
					}
				}
			}
			tex.SetPixels(colorMap);
			tex.Apply();

			byte[] bytes = tex.EncodeToPNG();
			File.WriteAllBytes(Application.dataPath + "/../SavedScreen.png", bytes);

			spriteMask.texture = tex;
			spriteMask.updateMask ();
		}

		/// <summary>
		/// Builds a mesh that covers only the playable cells and hands it to the sprite mask, so
		/// items outside those cells are masked off.
		/// </summary>
		public void createMeshMask ()
		{
			Mesh mesh = new Mesh ();
			mesh.name = "Item Mesh Mask";

			// Vertices form a (cols + 1) x (rows + 1) lattice, one vertex per grid corner, stored
			// row by row.
			Vector3[] vertices = new Vector3[(cols + 1) * (rows + 1)];
			for (int i = 0, y = 0; y <= rows; y++)
			{
				for (int x = 0; x <= cols; x++, i++)
				{
					vertices[i] = new Vector3 (x * ITEM_WIDTH, y * ITEM_HEIGHT);
				}
			}
			mesh.vertices = vertices;

			// Six indices per cell. vg skips one extra vertex per row because each lattice row has
			// cols + 1 vertices. Skipped cells keep six zeros, which collapses them to zero-area
			// triangles on vertex 0.
			int[] triangles = new int[cols * rows * 6];
			for (int tl = 0, vg = 0, y = 0; y < rows; y++, vg++)
			{
				for (int x = 0; x < cols; x++, tl += 6, vg++)
				{
					if (tiles[y, x].isThrowing() || tiles[y, x].isNone())
					{
						continue;
					}

					// For example, with cols = 3 cell (0,0) uses vertices 0, 4, 1 and 1, 4, 5, two
					// triangles over the square from (0,0) to (1.16, 1.16).
					triangles[tl + 0] = vg;
					triangles[tl + 1] = triangles[tl + 4] = vg + cols + 1;
					triangles[tl + 2] = triangles[tl + 3] = vg + 1;
					triangles[tl + 5] = vg + cols + 2;
				}
			}
			mesh.triangles = triangles;
			spriteMask.GetComponent<MeshFilter>().mesh = mesh;
			spriteMask.updateMask ();
		}

		/// <summary>
		/// Fills empty cells, then re-rolls until the board has no ready-made match and at least
		/// one legal move. It calls itself after each re-roll, so it only returns once both
		/// conditions hold.
		/// </summary>
		void fillBoard ()
		{
			// Pre fill and mark all match item
			for (int i = 0; i < rows; i++)
			{
				for (int j = 0; j < cols; j++)
				{
					if (items[i, j] == null && !tiles[i, j].isThrowing())
					{
						if (tiles[i, j].canFill() || tiles[i, j].isRandom())
						{
							randomItem(i, j);
						}
					}
				}
			}

			// findMatches also assigns specials to matched items. Fixed items therefore get
			// cancelSpecial, and the non-fixed ones are removed so the recursive call can redraw
			// them.
			if (findMatches())
			{
				for (int i = 0; i < rows; i++)
				{
					for (int j = 0; j < cols; j++)
					{
						// Re-random if it's a matched item
						if (matches[i, j] < 0)
						{
							if (!tiles[i, j].isFixed())
							{
								removeItem(i, j);
							}
							else
							{
								items[i, j].cancelSpecial ();
							}
						}
					}
				}

				fillBoard ();
			}
			else if (!hintController.findMoves())
			{
				// With no legal move left, every non-fixed item is cleared and the board is filled
				// again from scratch.
				for (int i = 0; i < rows; i++)
				{
					for (int j = 0; j < cols; j++)
					{
						if (tiles[i, j].isFixed() || items[i, j] == null)
						{
							continue;
						}

						removeItem(i, j);
					}
				}

				fillBoard();
			}
		}

		void resetBoard ()
		{
            maxCrushingTime = 0;
			// These locals shadow the fields on purpose to reach the full array capacity rather
			// than the current level size.
			int rows 		= Configuration.Instance.maxRows;
			int cols 		= Configuration.Instance.maxCols;

			for (int i = 0; i < rows; i++)
			{
				for (int j = 0; j < cols; j++)
				{
					if (items[i, j] != null)
					{
						removeItem(i, j);
					}

					if (tiles[i, j] != null)
					{
						Destroy (tiles[i, j]);
						tiles[i, j] = null;
					}
				}
			}
		}

		/// <summary>
		/// Recomputes each tile's fill flag from the top row down. A cell's flag depends on the
		/// cell above it, so that cell has to be settled first. The top row is always fillable
		/// because spawning happens there.
		/// </summary>
		void rebuildTile ()
		{
			for (int j = 0; j < cols; j++)
			{
				tiles[rows - 1, j].unblockFill ();
			}

			for (int i = rows - 2; i >= 0; i--)
			{
				for (int j = 0; j < cols; j++)
				{
					if (tiles[i, j].canFill ())
					{
						if (!canFill (i, j))
						{
							tiles[i, j].blockFill();
						}
					}
					else if (canFill (i, j))
					{
						tiles[i, j].unblockFill();
					}
				}
			}
		}

		/// <summary>
		/// A cell can be fed from above if the tile above fills or holds a movable item. A
		/// non-throwing cell can also be fed from the two upper diagonals through canFillCross.
		/// Callers pass r at most rows - 2, so r + 1 stays in range.
		/// </summary>
		bool canFill (int r, int c)
		{
			bool result = tiles[r + 1, c].canFill() || tiles[r + 1, c].canMove() && items[r + 1, c] != null;
			if (!tiles[r, c].isThrowing())
			{
				result |= isInCol(c - 1) && (tiles [r + 1, c - 1].canFillCross () || tiles [r + 1, c - 1].canMove () && items [r + 1, c - 1] != null);
				result |= isInCol(c + 1) && (tiles [r + 1, c + 1].canFillCross () || tiles [r + 1, c + 1].canMove () && items [r + 1, c + 1] != null);
			}
			return result;
		}

		/// <summary>
		/// True only when the cell is on the board, its tile allows movement, and it holds an item
		/// that can move.
		/// </summary>
		public bool canMoveItem (int r, int c)
		{
			return isInBoard (r, c) && tiles[r, c].canMove () && items[r, c] != null && items[r, c].canMove ();
		}

		public void lockTouch()
		{
			state |= State.TOUCH_LOCK;
		}

		public void unlockTouch()
		{
			state &= ~(State.TOUCH_LOCK);
			hintTime = 0;
		}

		/// <summary>
		/// True when any flag in the LOCKED mask is set.
		/// </summary>
		public bool isLock()
		{
			return (state & State.LOCKED) != 0;
		}

		/// <summary>
		/// Animates two items trading places and swaps them in the arrays only when the tween ends.
		/// If the swap makes no match, it calls itself with revert = true to animate back faster.
		/// The revert's callback swaps the arrays back and unlocks touch.
		/// </summary>
		void swipeItem (Vector2Board p1, Vector2Board p2, bool revert = false)
		{
			float DURATION 				= revert ? 0.1f : 0.25f;
			Vector2 position1 			= transformBoardPoint (p1.r, p1.c);
			Vector2 position2 			= transformBoardPoint (p2.r, p2.c);

			// The dragged item is drawn above the other item and grows during the move, so it
			// reads as the one being pushed.
			items[p1.r, p1.c].spriteRenderer.sortingOrder = 1;
			items[p2.r, p2.c].spriteRenderer.sortingOrder = 0;

			Sequence sequence = DOTween.Sequence ();
			sequence.Append(items[p1.r, p1.c].transform.DOLocalMove(position2, DURATION)).
				Join(items[p2.r, p2.c].transform.DOLocalMove (position1, DURATION));

			// Touch locks only on the forward swipe and stays locked through the whole crush and
			// refill cycle that follows. A revert keeps the lock until its own callback.
			if (!revert)
			{
				lockTouch ();
				sequence.Join (items[p1.r, p1.c].transform.DOScale (1.25f, DURATION));

				Singleton<SoundManager>.Instance.playSwipe();
			}
			else
			{
				Singleton<SoundManager>.Instance.playWrongMove();
			}

			// The arrays are swapped before isValidMove, because match finding reads the post-swap
			// layout.
			sequence.AppendCallback(delegate() {
				swapItem (p1, p2);

				if (revert) 
				{
					unlockTouch();
				} 
				else if (isValidMove (p1, p2)) 
				{
					removeMatched();
				} 
				else
				{ 
					swipeItem(p2, p1, true);
				}
			}).Join(items[p1.r, p1.c].transform.DOScale (1f, 0.1f));
		}

		/// <summary>
		/// Swaps only the array entries. Transforms are moved by the caller's tween or fall
		/// animation.
		/// </summary>
		public void swapItem (Vector2Board p1, Vector2Board p2)
		{
			Item tmpItem = items[p1.r, p1.c];
			items[p1.r, p1.c] = items[p2.r, p2.c];
			items[p2.r, p2.c] = tmpItem;
		}

		/// <summary>
		/// Decides whether a swap counts and starts its effect. Two specials together, or a BOMB or
		/// COLORED_BOMB with a fruit, always count and go to the combo controller. Anything else
		/// counts only if findMatches finds a match. A counted swap costs one move.
		/// </summary>
		bool isValidMove(Vector2Board p1, Vector2Board p2)
		{
            bool result = true;

			// A new turn resets the combo count and clears CONVEYORED, so conveyors advance once
			// after this turn settles.
			comboCounter = 1;
			state &= ~(State.CONVEYORED);

            if ((items[p1.r, p1.c].isSpecial() && items[p2.r, p2.c].isSpecial()) ||
                (items[p1.r, p1.c].getSpecial() == Item.Special.COLORED_BOMB && items[p2.r, p2.c].isFruit()) ||
                (items[p1.r, p1.c].getSpecial() == Item.Special.BOMB && items[p2.r, p2.c].isFruit()) ||
                (items[p2.r, p2.c].getSpecial() == Item.Special.COLORED_BOMB && items[p1.r, p1.c].isFruit()) ||
                (items[p2.r, p2.c].getSpecial() == Item.Special.BOMB && items[p1.r, p1.c].isFruit()))
			{
				combinationsController.doSpecialCombos (p1, p2);
			}
			else
			{
				result = findMatches();
			}

            if (result)
            {
                updateMove(-1);
			}

			return result;
		}

		/// <summary>
		/// Treats weightList as ascending cumulative thresholds with the total in the last entry,
		/// and picks the first entry whose threshold exceeds the roll. For example, thresholds 10,
		/// 25, 40 with roll 12 pick index 1. The list has to be non-empty.
		/// </summary>
		LevelLoader.ItemData getRandomItemData ()
		{
			int rand = UnityEngine.Random.Range(0, weightList[weightList.Count - 1].weight);
			int i = 0;
			for (; i < weightList.Count && weightList[i].weight <= rand; i++)
			{

			}
			return new LevelLoader.ItemData(weightList[i].type, weightList[i].special);
		}

		/// <summary>
		/// Picks uniformly among the distinct fruit types present on matchable tiles, leaving out
		/// otherType. It returns NONE when no such type is on the board.
		/// </summary>
		Item.Type getRandomItemType(Item.Type otherType = Item.Type.NONE)
		{
			List<Item.Type> typeList = new List<Item.Type>();

			for (int i = 0; i < rows; i++)
			{
				for (int j = 0; j < cols; j++)
				{
					if (tiles[i, j].canMatch() && items[i, j] != null && items[i, j].isFruit()
						&& items[i, j].type != otherType
						&& !typeList.Exists(x => x == items[i, j].type))
					{
						typeList.Add (items[i, j].type);
					}
				}
			}

			if (typeList.Count > 0)
			{
				return typeList[UnityEngine.Random.Range(0, typeList.Count)];
			}

			return Item.Type.NONE;
		}

		/// <summary>
		/// Spawns a pooled item at the cell's world position under the item layer. Data that is
		/// null or has type NONE is replaced by a weighted random item.
		/// </summary>
		public void randomItem (int r, int c, LevelLoader.ItemData itemData = null)
		{
			Transform itemObj = PoolBoss.Spawn(itemPrefab, transformBoardWorld (r, c), Quaternion.identity, itemLayerMask);
			items[r, c] = itemObj.GetComponent<Item>();
			if (itemData == null || itemData.type == Item.Type.NONE)
			{
				itemData = getRandomItemData();
			}
			
			items[r, c].initWithData(itemData);
			items[r, c].setPosition (r, c);
		}

		public void spawnItem2 (int c)
		{
			int r = topIdx[c];
			// Spawns one row above the column's top spawn row so that the new item visibly drops
			// in. The caller adds the move point and sets the grid position.
			Transform itemObj = PoolBoss.Spawn(itemPrefab, transformBoardWorld(r + 1, c), Quaternion.identity, itemLayerMask);
			items[r, c] = itemObj.GetComponent<Item>();
			items[r, c].initWithData(getRandomItemData());
		}

		public void spawnItem (int r, int c)
		{

		}

		/// <summary>
		/// p is in board local space. The clone copies only the type and the special.
		/// </summary>
		public Item cloneItem (Item item, Vector2 p)
		{
			Transform itemObj = PoolBoss.Spawn(itemPrefab, myTransform.TransformPoint(p), Quaternion.identity, itemLayerMask);
			Item clone = itemObj.GetComponent<Item>();
			clone.initWithData(new LevelLoader.ItemData(item.type, item.getSpecial()));
			return clone;
		}

		/// <summary>
		/// Returns the item to the pool and empties the cell. The caller has to make sure the cell
		/// holds an item.
		/// </summary>
		public void removeItem (int r, int c)
		{
			PoolBoss.Despawn (items[r, c].transform);
			items[r, c] = null;

			crushedCount--;
		}

		/// <summary>
		/// Fills the two rocket candidate lists from crushable tiles that are not yet marked.
		/// Callers clear both lists first; resetMatches does so.
		/// </summary>
		public void buildCrushList()
		{
			TargetManager targetManager = TargetManager.Instance;

			// Build tile crush list
			for (int r = 0; r < rows; r++)
			{
				for (int c = 0; c < cols; c++)
				{
					if (tiles[r, c].canCrush() && matches[r, c] == 0)
					{
						// A cell counts as "needed" when TargetManager is ordering its tile, or
						// its matchable item.
						if (targetManager.isOrdering(tiles[r, c]) || (itemCanMatch(r, c) && targetManager.isOrdering(items[r, c])))
						{
							needCrushList.Add (new Vector2Board(r, c));
						}
						else
						{
							normalCrushList.Add (new Vector2Board(r, c));
						}
					}
				}
			}
		}

		/// <summary>
		/// Full match pass. It records vertical run lengths per column, then runs the horizontal,
		/// vertical-special and square passes. Those turn the run data into specials and negative
		/// crush marks and reset leftover positive counts to 0.
		/// </summary>
		public bool findMatches ()
		{
			resetMatches();
			bool found = false;
				
			// Columns are scanned bottom up; each run of three or more same-type matchable items
			// stores its length in every cell of the run.
			for (int j = 0; j < cols; j++)
			{
				for (int i = 0; i < rows;)
				{
					if (itemCanMatch(i, j))
					{
						int last = i + 1;
	
						for (; last < rows && itemCanMatch(i, j, last, j); last++)
						{
								
						}
						
						// For example, rows 2 to 5 of one type give matchedCount 4, so
						// matches[2..5, j] = 4, and i jumps to 6.
						int matchedCount = last - i;
						if (matchedCount >= 3)
						{
							found = true;
							for (; i < last; i++)
							{
								matches[i, j] = matchedCount;
							}
						}
						else
						{
							i = last;
						}
					}
					else
					{
						i++;
					}
				}
			}
	
			found |= findMatchesHorz();
			found |= findMatchesVert();
			found |= findMatchesSquare();
			return found;
		}



		/// <summary>
		/// Scans each row from right to left. For every run of three or more it chooses a special
		/// and its cell, using the vertical run counts already in `matches` to detect crossings. It
		/// then marks the run's cells with negative delays or queues plain runs for later.
		/// </summary>
		bool findMatchesHorz ()
		{
			bool found = false;

			for (int i = 0; i < rows; i++)
			{
				for (int j = cols - 1; j >= 0;)
				{
					if (itemCanMatch (i, j))
					{
						int last 		= j - 1;
						// max_index follows the run cell with the largest vertical count, which is
						// where a crossing vertical run meets this row.
						int max_index 	= j;

						for (; last >= 0 && itemCanMatch(i, j, i, last); last--)
						{
							if (matches[i, last] > matches[i, max_index])
							{
								max_index = last;
							}
						}

						// The run covers columns last + 1 through j. For example, j = 6 and last =
						// 2 give 4 cells.
						int matchedCount = j - last;
						if (matchedCount >= 3)
						{
							found 				= true;

							// A colour bomb for six or more in a row, or for a crossing whose two
							// runs add to more than 6. For example, a row of 4 crossing a column
							// of 3 gives 7.
							if (matchedCount >= 6 || (matches[i, max_index] >= 3 && matchedCount + matches[i, max_index]> 6))
							{
								// Without a crossing, the bomb goes to the middle of the row run.
								if (matches[i, max_index] < 3)
								{
									max_index = j - matchedCount / 2;
								}

								items[i, max_index].setSpecial (Item.Special.COLORED_BOMB, INFINITE_TIME);
							}
							else if (matchedCount == 5)
							{
								// Five in a row puts a BOMB on the middle cell.
								max_index = j - 2;
								items[i, max_index].setSpecial (Item.Special.BOMB, INFINITE_TIME);
							}
							else if (matches[i, max_index] >= 3)
							{
								// Any other crossing: a CROSSWISE if the crossing cell has
								// same-type neighbours on both sides along either axis (T or plus
								// shapes), otherwise a WRAPPED, as at an L corner.
								if (isMatchT (i, max_index))
								{
									items[i, max_index].setSpecial (Item.Special.CROSSWISE, INFINITE_TIME);
								}
								else
								{
									items[i, max_index].setSpecial (Item.Special.WRAPPED, INFINITE_TIME);
								}
                            }
							else if (matchedCount == 4)
							{
								// Four in a row puts a vertical stripe on the swiped cell if it is
								// one of the two middle cells, otherwise on the second cell from
								// the right.
								if (isTouchBoard(i, j - 1))
								{
									max_index = j - 1;
								}
								else
								{
									max_index = j - 2;
								}
								items[i, max_index].setSpecial (Item.Special.STRIPED_V, INFINITE_TIME);
							}
							else
							{
								// A plain run of three gets no special. Its cells are queued as
								// MAX_MATCHES + 3 so that the final pass in findMatchesSquare
								// marks them.
								max_index = INFINITE_TIME;
								for (; j > last; j--)
								{
									matches[i, j] = matchedCount + MAX_MATCHES;
                                }
                            }

							// j counts down to last here, so the outer loop continues after the
							// run.
							if (max_index >= 0)
							{
								for (; j > last; j--)
								{
									// Cells outside any vertical run get descending negative
									// delays. With j = 5 and last = 2, the cells at 5, 4 and 3 get
									// -3, -2 and -1. Cells in a vertical run have their whole
									// column run marked toward the same special instead.
									if (matches[i, j] == 0)
									{
										matches[i, j] = last - j;
										items[i, j].makeSpecial (new Vector2Board(i, max_index));
									}
									else if (matches[i, j] > 0)
									{
										markMatchedVert(i, j, new Vector2Board(i, max_index));
									}
								}
							}
						}
						else
						{
							j = last;
						}
					}
					else
					{
						j--;
					}
				}
			}

			return found;
		}

		/// <summary>
		/// Walks each column's stored run lengths and places specials for vertical runs of four or
		/// more. It then marks the whole run as direct crushes that merge into the special's cell.
		/// </summary>
		bool findMatchesVert ()
		{
			bool found = false;

			for (int j = 0; j < cols; j++)
			{
				for (int i = 0; i < rows;)
				{
					int specialRow 	= INFINITE_TIME;
					// A value above MAX_MATCHES comes from a plain horizontal run. Removing the
					// offset lets the same length rules apply.
					int count   = matches[i, j];
                    
                    if (count > MAX_MATCHES)
                    {
                        count -= MAX_MATCHES;
                    }

					// Six or more gets a colour bomb and five a BOMB, each on the run's middle
					// cell (i + count / 2).
					if (count >= 6)
					{
						specialRow 					= i + count / 2;
						items[specialRow, j].setSpecial (Item.Special.COLORED_BOMB, INFINITE_TIME);
					}
                    else if (count == 5)
					{
						specialRow = i + count / 2;
						items[specialRow, j].setSpecial (Item.Special.BOMB, INFINITE_TIME);
					}
					else if (count == 4)
					{
						// Four in a column puts a horizontal stripe on the swiped cell if it is
						// one of the two middle cells, otherwise on the cell one above the run's
						// bottom.
						if (isTouchBoard(i + 2, j))
						{
							specialRow = i + 2;
						}
						else
						{
							specialRow = i + 1;
						}
						items[specialRow, j].setSpecial (Item.Special.STRIPED_H, INFINITE_TIME);
					}

					if (specialRow >= 0)
					{
						markMatchedVert(i + count - 1, j, new Vector2Board(specialRow, j));
						// Skips the rest of a run once it is handled. When specialRow < 0 the loop moves
						// one row at a time, so the other cells of a run are read again.
						i += count;
					}
					else
					{
						i++;
					}
				}
			}

			return found;
		}

		/// <summary>
		/// True when (r, c) is either end of the last swipe, so specials land where the player
		/// moved.
		/// </summary>
		bool isTouchBoard (int r, int c)
		{
			return touchStart.r == r && touchStart.c == c || touchEnd.r == r && touchEnd.c == c;
		}

		/// <summary>
		/// Finds 2x2 blocks of one matchable type whose other three cells are not already marked.
		/// It places a SQUARED special and marks every same-type run through the block's diagonal
		/// corners. A second pass then resolves the plain runs that are still only counted.
		/// </summary>
		bool findMatchesSquare ()
		{
			bool found = false;

			for (int i = 0; i < rows - 1; i++)
			{
				for (int j = 0; j < cols - 1; j++)
				{
					if (itemCanMatch (i, j) && 
						itemCanMatch (i, j, i + 1, j) && matches[i + 1, j] >= 0 &&
						itemCanMatch (i, j, i + 1, j + 1) && matches[i + 1, j + 1] >= 0 &&
						itemCanMatch (i, j, i, j + 1) && matches[i, j + 1] >= 0)
					{
						int row = i;
						int col = j;

						// The special goes on whichever square cell was swiped, and defaults to
						// the lower-left cell.
						if (isTouchBoard(i + 1, j))
						{
							row = i + 1;
						}
						else if (isTouchBoard(i, j + 1))
						{
							col = j + 1;
						}
						else if (isTouchBoard(i + 1, j + 1))
						{
							row = i + 1;
							col = j + 1;
						}

						items[row, col].setSpecial (Item.Special.SQUARED, INFINITE_TIME);
						Vector2Board specialPos = new Vector2Board (row, col);
						// Expanding from the two diagonal corners covers both rows and both
						// columns of the square, along with any same-type extension of those
						// lines.
						markMatchedHorz(i, j, specialPos);
						markMatchedVert(i, j, specialPos);
						markMatchedHorz(i + 1, j + 1, specialPos);
						markMatchedVert(i + 1, j + 1, specialPos);
						found = true;
					}
				}
			}

			// Clean-up pass: vertical runs of exactly three and queued plain horizontal runs
			// become -1 marks; any other leftover positive value is reset to 0.
			for (int i = 0; i < rows; i++)
			{
				for (int j = cols - 1; j >= 0; j--)
				{
					// A vertical 3-run cell is still exactly 3 only if no other pass changed it.
					if (matches[i, j] == 3)
					{
						markMatchedVert(i, j, Vector2Board.outSide);
					}
					else if (matches[i, j] > MAX_MATCHES)
					{
						markMatchedHorz(i, j, Vector2Board.outSide);
					}
					else if (matches[i, j] > 0)
					{
						// Leaves only 0 or negative values, which is what removeMatched reads.
						matches[i, j] = 0;
					}
				}
			}

			return found;
		}

		/// <summary>
		/// True when (r, c) is on the board and both its tile and its item allow matching.
		/// </summary>
		public bool itemCanMatch (int r, int c)
		{
			return isInBoard (r, c) && tiles[r, c].canMatch () && items[r, c] != null && items[r, c].canMatch ();
		}

		/// <summary>
		/// Checks only that the second cell is matchable and has the same type as the first. The
		/// caller must have checked the first cell already.
		/// </summary>
		public bool itemCanMatch (int r, int c, int r2, int c2)
		{
			return isInBoard(r2, c2) && tiles[r2, c2].canMatch() && items[r2, c2] != null && items[r2, c2].canMatch() && items[r2, c2].type == items[r, c].type;
		}

		/// <summary>
		/// True when the cell has matching neighbours on both sides vertically or on both sides
		/// horizontally.
		/// </summary>
		bool isMatchT (int r, int c)
		{
			return (isInBoard(r - 1, c) && itemCanMatch (r, c, r - 1, c) && isInBoard (r + 1, c) && itemCanMatch (r, c, r + 1, c)) ||
				(isInBoard (r, c - 1) && itemCanMatch (r, c, r, c - 1) && isInBoard (r, c + 1) && itemCanMatch (r, c, r, c + 1));
		}

		/// <summary>
		/// Marks the cell and every contiguous same-type cell above and below it with -1, and
		/// points each one at specialPos, where its special merges.
		/// </summary>
		void markMatchedVert (int r, int c, Vector2Board specialPos)
		{
			matches[r, c] = -1;
			items[r, c].makeSpecial (specialPos);

			// Mark up
			for (int i = r - 1; i >= 0 && itemCanMatch (r, c, i, c); i--)
			{
				matches[i, c] = -1;
				items[i, c].makeSpecial(specialPos);
			}

			// Mark down
			for (int i = r + 1; i < rows && itemCanMatch (r, c, i, c); i++)
			{
				matches[i, c] = -1;
				items[i, c].makeSpecial(specialPos);
			}
		}

		/// <summary>
		/// Same as markMatchedVert, but spreads left and right along the row.
		/// </summary>
		void markMatchedHorz (int r, int c, Vector2Board specialPos)
		{
			matches[r, c] = -1;
			items[r, c].makeSpecial (specialPos);

			// Mark left
			for (int j = c - 1; j >= 0 && itemCanMatch (r, c, r, j); j--)
			{
				matches[r, j] = -1;
				items[r, j].makeSpecial(specialPos);
			}

			// Mark right
			for (int j = c + 1; j < cols && itemCanMatch (r, c, r, j); j++)
			{
				matches[r, j] = -1;
				items[r, j].makeSpecial(specialPos);
			}
        }

        /// <summary>
        /// Queues a crush at the given delay unless the cell already carries a negative direct
        /// mark. The default -1 makes it a direct mark. Off-board cells are ignored.
        /// </summary>
        public void markMatched(int r, int c, int delay = INFINITE_TIME)
        {
			if (isInBoard (r, c) && matches[r, c] >= 0)
            {
                matches[r, c] = delay;
            }
		}

		/// <summary>
		/// Zeroes the marks for the current level size and rebuilds the rocket candidate lists from
		/// the cleared state.
		/// </summary>
		public void resetMatches ()
		{
			for (int i = 0; i < rows; i++)
			{
				for (int j = 0; j < cols; j++)
				{
					matches[i, j] = 0;
				}
			}

			needCrushList.Clear ();
			normalCrushList.Clear ();
			buildCrushList ();
		}

		/// <summary>
		/// Runs one crush round from the marks. Negative cells crush directly and
		/// MAX_MATCHES-offset cells indirectly, each with its delay. It then lets tiles schedule
		/// their own crushes, scores and tracks the longest animation, and starts the refill
		/// coroutine that waits for it.
		/// </summary>
		public void removeMatched ()
		{
			bool isCombo = false;

			for (int i = 0; i < rows; i++)
			{
				for (int j = 0; j < cols; j++)
				{
					// crush rewrites the cell to 1 or 2, so cells already crushed through a
					// special earlier in this loop match neither branch.
					if (matches[i, j] < 0)
					{
						isCombo = true;
						crush (i, j, -matches[i, j]);
					}
                    else if (matches[i, j] >= MAX_MATCHES)
                    {
                        crush (i, j, matches[i, j] - MAX_MATCHES);
                    }
				}
			}
						
			int time;
			for (int i = 0; i < rows; i++)
			{
				for (int j = 0; j < cols; j++)
				{
					// Each tile that scheduled a crush (a time of 0 or more) earns 20 points and
					// can extend the wait before refilling.
					time = tiles[i, j].scheduleCrush ();
					if (maxCrushingTime < time)
					{
						maxCrushingTime = time;
					}

					if (time >= 0)
					{
						updateScore (POINT_PER_COMBO);
					}
				}
			}
						
			// Fill flags are recalculated because crushed tiles can change which cells can receive
			// items.
			rebuildTile ();
			TargetManager.Instance.processTargets (moves);

			if (isCombo)
			{
				Singleton<SoundManager>.Instance.playComboSound (comboCounter - 1);
			}

			// Refill runs as a coroutine so it can wait for the crush animations; it calls
			// removeMatched again if the fall creates new matches.
			StartCoroutine(fillItems2 ());
		}

		/// <summary>
		/// Crushes one cell after delay milliseconds. A negative mark makes it a direct crush that
		/// also hits the four neighbours; otherwise it is an indirect crush. It sets off the item's
		/// special, scores the item, and clears the cell once the item accepts the crush.
		/// </summary>
		void crush (int r, int c, int delay)
		{
			// Cells already crushed this round are skipped, which stops specials and neighbour
			// chains from recursing forever.
			if (!isInBoard (r, c)  || matches[r, c] == DIRECT_CRUSH  || matches[r, c] == INDIRECT_CRUSH)
			{
				return;
			}

			// Direct crush
			if (matches[r, c] < 0)
			{
				matches[r, c] = DIRECT_CRUSH;
			}
			// Indirect crush
			else
			{
				matches[r, c] = INDIRECT_CRUSH;
			}

			// time stays -1 unless an item accepts the crush.
			int time = -1;
			Item.Type matchedType = Item.Type.NONE;
			int coreScore = 0;

			// With no item, or an item that does not react to neighbours, the tile itself takes
			// the hit.
			if (items[r, c] == null || !items[r, c].canMatchNeighbour())
			{
				tiles[r, c].prepareCrush(delay, true);
			}

			if (tiles[r, c].canMove() && items[r, c] != null)
			{
				matchedType = items[r, c].getType ();
				if (items[r, c].isSpecial())
				{
					crushSpecial(r, c, delay);
				}

				time = items[r, c].prepareCrush(delay);

				// Direct crushes score by combo depth and indirect ones a flat 20. For example,
				// the third cascade of one swipe gives 60 per matched item.
				if (matches[r, c] == DIRECT_CRUSH)
                {
					coreScore = comboCounter * POINT_PER_COMBO;
                }
				else
				{
					coreScore = POINT_PER_COMBO;
				}

				// A crushed BEE leaves honey on its tile after its crush time.
				if (matchedType == Item.Type.BEE)
				{
					StartCoroutine (tiles[r, c].makeHoney(time));
				}
			}
			
			// Only direct crushes spread to the orthogonal neighbours: each neighbour tile takes a
			// hit, and neighbour items that react to neighbours are crushed with the same delay.
			if (matches[r, c] == DIRECT_CRUSH)
			{
				// Crush neighbour
				for (int neighbourIndex = 0; neighbourIndex < neighbour.Length; neighbourIndex++)
				{
					if (!isInBoard(r + neighbour[neighbourIndex].r, c + neighbour[neighbourIndex].c))
					{
						continue;
					}

					tiles[r + neighbour[neighbourIndex].r, c + neighbour[neighbourIndex].c].prepareCrush(delay, false);

					if (items[r + neighbour[neighbourIndex].r, c + neighbour[neighbourIndex].c] != null && items[r + neighbour[neighbourIndex].r, c + neighbour[neighbourIndex].c].canMatchNeighbour())
					{
						crush (r + neighbour[neighbourIndex].r, c + neighbour[neighbourIndex].c, delay);
					}
				}
			}

			// The cell is freed as soon as the item accepts the crush, while its animation
			// continues until time ms, which the refill waits for.
			if (time >= 0)
			{
				items[r, c] = null;

				if (maxCrushingTime < time)
				{
					maxCrushingTime = time;
				}
			}

			if (coreScore > 0)
			{
				updateScore (coreScore);
			}
		}

		public void makeHoney (int r, int c)
		{
		}

		/// <summary>
		/// Drops candidates that have been marked or crushed since the lists were built, then picks
		/// a random cell. Target cells come first, any crushable cell next, and outSide when
		/// neither list has any left.
		/// </summary>
		public Vector2Board getNeedCrush ()
		{
			int i = 0;
			while (i < needCrushList.Count)
			{
				if (matches[needCrushList[i].r, needCrushList[i].c] != 0)
				{
					needCrushList.RemoveAt (i);
				}
				else
				{
					i++;
				}
			}

			i = 0;
			while (i < normalCrushList.Count)
			{
				if (matches[normalCrushList[i].r, normalCrushList[i].c] != 0)
				{
					normalCrushList.RemoveAt (i);
				}
				else
				{
					i++;
				}
			}

			if (needCrushList.Count > 0)
			{
				return needCrushList[UnityEngine.Random.Range (0, needCrushList.Count)];
			}

			if (normalCrushList.Count > 0)
			{
				return normalCrushList[UnityEngine.Random.Range (0, normalCrushList.Count)];
			}

			return Vector2Board.outSide;
		}

		/// <summary>
		/// Collects the unmarked matchable cells of one type and shuffles them. Each index swaps
		/// with a random index at or after it, which gives a uniform random order.
		/// </summary>
		public List<Vector2Board> getItemsByType (Item.Type type)
		{
			List<Vector2Board> itemList = new List<Vector2Board>();
			for (int i = 0; i < rows; i++)
			{
				for (int j = 0; j < cols; j++)
				{
					if (itemCanMatch(i, j) && items[i, j].type == type && matches[i, j] == 0)
					{
						itemList.Add(new Vector2Board(i, j));
					}
				}
			}

			for (int i = 0; i < itemList.Count; i++)
			{
				int last = UnityEngine.Random.Range(i, itemList.Count);
				if (i != last)
				{
					Vector2Board tmp = itemList[i];
					itemList[i] = itemList[last];
					itemList[last] = tmp;
				}
			}

			return itemList;
		}

		public int getMove ()
		{
			return moves;
		}

		/// <summary>
		/// Lets other components extend the wait before the next refill; it only ever raises the
		/// value.
		/// </summary>
		public void setCrushingTime (int crushingTime)
		{
			if (maxCrushingTime < crushingTime)
			{
				maxCrushingTime = crushingTime;
			}
		}

		/// <summary>
		/// Runs the effect of the special at (r, c). Each kind crushes or transforms other cells
		/// with extra delay in milliseconds, so effects travel across the board. Cells off the
		/// board are dropped by crush's own bounds check.
		/// </summary>
		void crushSpecial (int r, int c, int delay)
		{
			switch (items[r, c].getSpecial())
			{
			case Item.Special.STRIPED_H:
				{
					// A horizontal stripe clears the whole row, 30 ms later per column of
					// distance. With c = 2, column 6 gets delay + 120.
					for (int j = 0; j < cols; j++)
					{
						crush (r, j, delay + Mathf.Abs (j - c) * 30);
					}

					StartCoroutine(EffectManager.Instance.showStripedHorz(delay, transformBoardWorld(r, c)));
					Singleton<SoundManager>.Instance.playStriped(delay * 0.001f);
				}

                break;

			case Item.Special.STRIPED_V:
				{
					for (int i = 0; i < rows; i++)
					{
						crush (i, c, delay + Mathf.Abs (i - r) * 30);
					}

					StartCoroutine(EffectManager.Instance.showStripedVert(delay, transformBoardWorld(r, c)));
					Singleton<SoundManager>.Instance.playStriped(delay * 0.001f);
				}
                break;

			case Item.Special.WRAPPED:
                // A wrapped special clears the 3 x 3 block around it, 30 ms after its own delay.
                for (int i = r - 1; i <= r + 1; i++)
                {
                    for (int j = c - 1; j <= c + 1; j++)
                    {
                        crush (i, j, delay + 30);
                    }
                }

				StartCoroutine(EffectManager.Instance.showWrappedExplosion(delay, transformBoardWorld(r, c)));
				Singleton<SoundManager>.Instance.playExplosion(delay * 0.001f);
                break;

			case Item.Special.CROSSWISE:
                // Clears both diagonals through (r, c) by solving for the column in each row: i -
                // r + c and r + c - i.
                for (int i = 0; i < rows; i++)
                {
                    crush(i, i - r + c, delay + Mathf.Abs (r - i) * 30);
                    crush(i, r + c - i, delay + Mathf.Abs (r - i) * 30);
                }

				StartCoroutine(EffectManager.Instance.showCrossWiseExplosion(delay, transformBoardWorld(r, c)));
				Singleton<SoundManager>.Instance.playStriped(delay * 0.001f);
				Singleton<SoundManager>.Instance.playStriped(delay * 0.001f);
                break;

			case Item.Special.SQUARED:
				// A square launches one rocket at a target-first candidate and crushes it 100 ms
				// before the rocket's estimated arrival.
				Vector2Board nextPos = getNeedCrush();
				if (nextPos != Vector2Board.outSide)
				{
					// Rocket.getEstimateTime is in seconds, so it is multiplied by 1000 to match
					// the millisecond delays.
					crush(nextPos.r, nextPos.c, delay + (int)(Rocket.getEstimateTime(transformBoardWorld(r, c), transformBoardWorld(nextPos.r, nextPos.c)) * 1000) - 100);
					StartCoroutine(EffectManager.Instance.showRocket(delay, transformBoardWorld(r, c), transformBoardWorld(nextPos.r, nextPos.c), items[r, c].type));
					Singleton<SoundManager>.Instance.playSquareIdle(delay * 0.001f);
				}
                break;

			case Item.Special.COLORED_BOMB:
				{
					// A colour bomb picks a random other type on the board and turns every such
					// item into its own type, keeping each item's special. It crushes nothing
					// directly.
					Item.Type type = getRandomItemType(items[r, c].getType ());
					if (type != Item.Type.NONE)
					{
						List<Vector2Board> itemList = getItemsByType(type);

						for (int i = 0; i < itemList.Count; i++)
						{
							int time = delay + (int) (SpecialColor.getEstimateTime(transformBoardWorld(r, c), transformBoardWorld(itemList[i].r, itemList[i].c)) * 1000);

							items[itemList[i].r, itemList[i].c].change(items[r, c].getType (), items[itemList[i].r, itemList[i].c].getSpecial(), time);
							StartCoroutine(EffectManager.Instance.showSpecialColor(delay, transformBoardWorld(r, c),transformBoardWorld(itemList[i].r, itemList[i].c), items[r, c].type));
							Singleton<SoundManager>.Instance.playColoringCandyIdle(delay * 0.001f);

							// Each following target starts 50 ms later, so the colour effects fan
							// out one after another.
							delay += 50;

							if (maxCrushingTime < time)
							{
								maxCrushingTime = time;
							}
						}
					}
				}
				break;

			case Item.Special.BOMB:
				{
					// A BOMB picks any present type, which may be its own, and crushes every item
					// of that type after a 350 ms lead plus the bolt's travel time.
					Item.Type type = getRandomItemType ();
					if (type != Item.Type.NONE)
					{
						List<Vector2Board> itemList = getItemsByType (type);
						for (int i = 0; i < itemList.Count; i++)
						{
							crush (itemList[i].r, itemList[i].c, delay + 350 + (int) (LightningBolt.getEstimateTime(transformBoardWorld(r, c), transformBoardWorld(itemList[i].r, itemList[i].c)) * 1000));
							StartCoroutine (EffectManager.Instance.showLightningBolt(delay, transformBoardWorld(r, c), transformBoardWorld(itemList[i].r, itemList[i].c)));
							Singleton<SoundManager>.Instance.playColorBombIdle(delay * 0.001f);
							delay += 50;
						}
					}
				}
				break;
			}
		}

		/// <summary>
		/// Lists every fruit on a movable tile, shuffled in the same way as getItemsByType, for the
		/// end-of-level bonus.
		/// </summary>
		public List<Vector2Board> getBonusItems ()
		{
			List<Vector2Board> itemList = new List<Vector2Board>();
			for (int i = 0; i < rows; i++)
			{
				for (int j = 0; j < cols; j++)
				{
					if (tiles[i, j].canMove() && items[i, j] != null && items[i, j].isFruit ())
					{
						itemList.Add(new Vector2Board(i, j));
					}
				}
			}

			for (int i = 0; i < itemList.Count; i++)
			{
				int last = UnityEngine.Random.Range(i, itemList.Count);
				if (i != last)
				{
					Vector2Board tmp = itemList[i];
					itemList[i] = itemList[last];
					itemList[last] = tmp;
				}
			}

			return itemList;
		}

		/// <summary>
		/// End-of-level bonus. Specials still on the board are set off first. With none left, each
		/// remaining move turns a random fruit into a striped item worth 500 points and crushes it.
		/// With neither left, the win popup shows. Each removeMatched ends in fillItems2, which
		/// calls this again while moves remain.
		/// </summary>
		public void crushBonus ()
		{
			lockTouch ();
			resetMatches ();
			comboCounter = 1;

			bool found = false;

			// Crush special first
			for (int i = 0; i < rows; i++)
			{
				for (int j = 0; j < cols; j++)
				{
					if (items[i, j] != null && items[i, j].isSpecial())
					{
						found = true;
						// MAX_MATCHES with no added delay queues an immediate indirect crush that
						// sets off the special.
						matches[i, j] = MAX_MATCHES;
					}
				}
			}

			if (found)
			{
				removeMatched ();
			}
			else if (moves > 0)
			{
				// For example, with 3 moves left, three fruits become striped at delays 0, 50 and
				// 100, and are crushed at 500, 550 and 600 ms.
				int newMove       = moves;
				int delay  			= 0;

				int row, col;
				int index = 0;
				List<Vector2Board> itemList = getBonusItems();
				while (newMove > 0 && index < itemList.Count)
				{
					newMove--;
					updateMove (-1);
					updateScore (500);
					row 				= itemList[index].r;
					col 				= itemList[index].c;

					if (UnityEngine.Random.Range(0, 2) == 0)
					{
						items[row, col].change(items[row, col].getType(), Item.Special.STRIPED_H, delay);
					}
					else
					{
						items[row, col].change(items[row, col].getType(), Item.Special.STRIPED_V, delay);
					}

					// The MAX_MATCHES offset makes removeMatched crush the cell indirectly 500 ms
					// after its change delay.
					markMatched(row, col, MAX_MATCHES + delay + 500);

					index++;
					delay 				+= 50;
				}

				removeMatched ();
			}
			else
			{
				ShowWinPopup ();
			}
		}

		/// <summary>
		/// Flies the hidden object to a world position at half scale, then destroys it. The id is
		/// removed from the dictionary at once, so a second call with the same id throws
		/// KeyNotFoundException.
		/// </summary>
		public void crushHiddenItem (int hiddenId, Vector2 position)
		{
			Sequence sequence = DOTween.Sequence();
			sequence.SetAutoKill(true);
			hiddenItems[hiddenId].GetComponent<SpriteRenderer>().sortingLayerName = "TransparentFX";
			sequence.Append(hiddenItems[hiddenId].transform.DOMove(position, 0.5f).SetEase(Ease.OutCubic));
			sequence.Join(hiddenItems[hiddenId].transform.DOScale(0.5f, 0.5f));
			GameObject itemObj = hiddenItems[hiddenId];
			sequence.AppendCallback(() =>
				{
					Destroy(itemObj);
				});
			hiddenItems.Remove(hiddenId);
		}

		/// <summary>
		/// Number of rows between two y values, with a half-unit bias. For example, a gap of 2.4
		/// gives floor(2.9 / 1.16) = 2.
		/// </summary>
		public int getStepCount (Vector2 p1, Vector2 p2)
		{
			return Mathf.FloorToInt((Mathf.Abs(p2.y - p1.y) + 0.5f) / ITEM_HEIGHT);
		}

		/// <summary>
		/// Refill cycle after a crush round. It waits for the longest crush animation, then moves
		/// items down pass by pass, spawning new items at each column's top until nothing moves,
		/// and plays all the falls at once. It then either cascades into removeMatched or ends the
		/// turn.
		/// </summary>
		public IEnumerator fillItems2 ()
		{
			lockTouch ();
            // Each cascade raises the combo count, which multiplies direct-crush scores in the
            // next round.
            comboCounter++;

			// maxCrushingTime is in milliseconds.
			yield return new WaitForSeconds (maxCrushingTime * 0.001f);

			maxCrushingTime = 0;
			rebuildTile ();
			int count = 1;
			bool found = true;
			// Each pass moves items at most one step, and count is the pass number, so every
			// item's waypoints are ordered by step and falls move in sync.
			while (found)
			{
				found = false;
				for (int i = 0; i < rows - 1; i++)
				{
					for (int j = 0; j < cols; j++)
					{
						// Only cells below the column's spawn row are filled from above; the spawn
						// row itself is handled after the column loop.
						if (items[i, j] == null && tiles[i, j].canMove() && i < topIdx[j])
						{
                            int pos = i + 1;
							// Throwing tiles are passed through, so items can drop across gaps in
							// a column.
							for (; pos <= topIdx[j] && tiles[pos, j].isThrowing(); pos++)
							{

							}

							// Pulls the item from the nearest non-throwing cell above when that
							// cell feeds downward or holds a movable item. If that cell is empty,
							// nothing moves this pass and a later pass fills it.
							if (pos <= topIdx[j] && (tiles[pos, j].canFill() || canMoveItem(pos, j)))
							{
								if (items[pos, j] != null)
								{
									items[i, j] = items[pos, j];
									items[pos, j] = null;
									items[i, j].addMovePoint(transformBoardPoint(i, j), count);
									items[i, j].setPosition(i, j);
									found = true;
								}
							}
							else
							{
								// With no source straight above, an item can slide in from an
								// upper diagonal. The left one is the default, and the right one
								// is taken when the left is unavailable or the right has a shorter
								// estimated delay.
								int dir = canMoveItem(i + 1, j - 1) ? -1 : 0;
								if (canMoveItem(i + 1, j + 1) && (dir == 0 || items[i + 1, j + 1].getEstimateDelay() < items[i + 1, j - 1].getEstimateDelay()))
								{
									dir = 1;
								}

								if (dir != 0)
								{
									items[i, j] 				= items[i + 1, j + dir];
									items[i + 1, j + dir] 		= null;
									items[i, j].addMovePoint(transformBoardPoint(i, j), count);
									items[i, j].setPosition(i, j);
									found 						= true;
								}
							}
						}
					}
				}

				// Each column's spawn row gets a fresh item when it is empty and movable; this
				// keeps the loop going until the board is full.
				for (int j = 0; j < cols; j++)
				{
					int i = topIdx[j];
					if (items[i, j] == null && tiles[i, j].canMove())
					{
						spawnItem2(j);
						items[i, j].addMovePoint(transformBoardPoint(i, j), count);
						items[i, j].setPosition(i, j);
						found = true;
					}
				}

				count++;
			}

			// move() plays the queued waypoints and returns how long the fall takes; the coroutine
			// waits for the longest one.
			float maxTimeMoved = 0;
			for (int i = 0; i < rows; i++)
			{
				for (int j = 0; j < cols; j++)
				{
					if (items[i, j] != null)
					{
						float timeMoved = items[i, j].move();
						if (timeMoved > maxTimeMoved)
						{
							maxTimeMoved = timeMoved;
						}
					}
				}
			}
			yield return new WaitForSeconds(maxTimeMoved);

			// New matches after the fall start another crush round, which ends in this coroutine
			// again.
			if (findMatches())
			{
				removeMatched();
			}
			else
			{
				// Out of moves: the target effects have to finish before completion or loss is
				// judged.
				if (moves <= 0)
				{
					yield return StartCoroutine(TargetManager.Instance.waitToFinishEffect());
				}

				// On the first completion it plays the bonus sound and the celebration; WINNING
				// then marks the board so later bonus rounds skip it.
				if (TargetManager.Instance.isCompleted())
				{
					if ((state & State.WINNING) == 0)
					{
						Singleton<SoundManager>.Instance.playBonusTime();
					}
					yield return StartCoroutine(TargetManager.Instance.waitToFinishEffect());

					if ((state & State.WINNING) == 0)
					{
						yield return new WaitForSeconds(1f);

						// The character is shown for every level type except one; the confetti is
						// always spawned.
						if (Rainbow.GameManager.Instance.PlayingLevelType != LevelType.Taiwan)
						{
							MainCharacter mc = PoolBoss.Spawn("Main Character", new Vector2(0f, 5.5f), Quaternion.identity, TargetManager.Instance.transform).GetComponent<MainCharacter>();
							mc.appear();
						}
						PoolBoss.SpawnInPool("Confetti", new Vector2(0f, 3.65f), Quaternion.identity);
					}

                    // Moves left, or the first completion, lead into the bonus round. moveLeft is
                    // captured only when no moves were bought. After that, a round that ends with
                    // no moves shows the final win popup.
                    if (moves > 0 || (state & State.WINNING) == 0)
                    {
                        if (Rainbow.GameManager.Instance.GetPopupObject(PopupObjectType.WinMessagePopup) == null && (state & State.WINNING) == 0)
                        {
							ShowWinMessagePopup ();
							yield return new WaitForSeconds(2.5f);
                        }

						if (boughtMove == 0)
						{
							moveLeft = moves;
						}
						crushBonus ();
                    }
					else
					{
						Singleton<SoundManager>.Instance.playLevelCompleted();
						ShowWinPopup ();
					}

					// Set after either branch, so crushBonus rounds come back here without
					// repeating the celebration.
					state |= State.WINNING;
				}
				else if (moves <= 0)
				{
					// Not completed with no moves left is a loss.
					TargetManager.Instance.processLose();
					Singleton<SoundManager>.Instance.playLevelFailed();
					ShowOutOfMovePopup ();
				}
				else if ((state & State.CONVEYORED) == 0)
				{
					// The first time the turn settles, conveyors advance and the refill runs again
					// with CONVEYORED set. The second time, control goes to findMoves.
					moveConveyor ();
				}
				else
				{
					// findMoves either unlocks touch for the next swipe or shuffles when no move
					// exists.
					StartCoroutine(findMoves ());
				}
			}
			
			yield return null;
		}

		/// <summary>
		/// Sends the result of the level to analytics. moveLeft is overwritten with the remaining
		/// moves when any are left.
		/// </summary>
		public void gameOver ()
		{
			bool isSuccess = false;

			if (TargetManager.Instance.isCompleted())
			{
				isSuccess = true;
			}

			if (moves > 0)
			{
				moveLeft = moves;
			}

			Dictionary<string, object> parameters = new Dictionary<string, object>();
			parameters.Add("Level", Rainbow.GameManager.Instance.PlayingLevel);
			parameters.Add("Success", isSuccess);
			parameters.Add("Score", score);
			parameters.Add("Move Left", moveLeft);
			parameters.Add("Used Booster", usedBooster);
			parameters.Add("Bought Moves", boughtMove);
			parameters.Add("Life Count", Rainbow.GameManager.Instance.LifeCount);
			parameters.Add("Play Count", playCounter);

			Singleton<AnalyticsManager>.Instance.logGameover(parameters);
		}

		/// <summary>
		/// When no legal move exists, it shows the no-matches popup, resets the combo, shuffles,
		/// and refills so the shuffle can cascade. Otherwise it just gives control back to the
		/// player.
		/// </summary>
		IEnumerator findMoves ()
		{
			if (!hintController.findMoves())
			{
				Singleton<SoundManager>.Instance.playNomatch();
				ShowNoMatchesPopup();
				comboCounter = 1;
				yield return new WaitForSeconds (2f);

				// The shuffle is followed by a full refill cycle, which can find matches and run
				// further rounds before touch unlocks.
				hintController.shuffle(false);
				yield return new WaitForSeconds (1f);

				StartCoroutine(fillItems2 ());
                hintTime = 0;
			}
			else
			{
				unlockTouch ();
			}
		}

		/// <summary>
		/// Moves the items and tiles of each conveyor one step along its chain, with the last cell
		/// wrapping to the first, and tweens them into place. It sets CONVEYORED so it runs once
		/// per turn, then starts a refill.
		/// </summary>
		void moveConveyor ()
		{
			state |= State.CONVEYORED;
			if (conveyorList.Count > 0)
			{
				for (int i = 0; i < conveyorList.Count; i++)
				{
					List<Vector2Board> conveyor = conveyorList[i];
					// The last cell's item and tile are saved before the shift overwrites them,
					// and they go into the first cell.
					Item item = items[conveyor[conveyor.Count - 1].r, conveyor[conveyor.Count - 1].c];
					Tile tile = tiles[conveyor[conveyor.Count - 1].r, conveyor[conveyor.Count - 1].c];

					// Copies backward from the end, so every cell receives its predecessor's
					// content before that predecessor is overwritten.
					for (int j = conveyor.Count - 1; j > 0; j--)
					{
						items[conveyor[j].r, conveyor[j].c] = items[conveyor[j-1].r, conveyor[j-1].c];
						if (items[conveyor[j].r, conveyor[j].c] != null)
						{
							items[conveyor[j].r, conveyor[j].c].transform.DOLocalMove(transformBoardPoint (conveyor[j].r, conveyor[j].c), 0.6f).SetEase(conveyorEase);
						}

						tiles[conveyor[j].r, conveyor[j].c] = tiles[conveyor[j - 1].r, conveyor[j - 1].c];
						tiles[conveyor[j].r, conveyor[j].c].transform.DOLocalMove(transformBoardPoint (conveyor[j].r, conveyor[j].c), 0.6f).SetEase(conveyorEase);
					}

					items[conveyor[0].r, conveyor[0].c] = item;
					if (items[conveyor[0].r, conveyor[0].c] != null)
					{
						items[conveyor[0].r, conveyor[0].c].transform.DOLocalMove(transformBoardPoint (conveyor[0].r, conveyor[0].c), 0.6f).SetEase(conveyorEase);
					}

					tiles[conveyor[0].r, conveyor[0].c] = tile;
					tiles[conveyor[0].r, conveyor[0].c].transform.DOLocalMove(transformBoardPoint (conveyor[0].r, conveyor[0].c), 0.6f).SetEase(conveyorEase);
				}

				// Adds the 0.6 s slide to the wait, so fillItems2 starts after the conveyor
				// animation.
				maxCrushingTime += 600;
			}

			StartCoroutine(fillItems2 ());
		}

		public void pause ()
		{
			state |= State.PAUSED;			
		}

		public void resume ()
		{
			state &= ~(State.PAUSED);
		}

		public void doWin ()
		{
			state |= State.WINNING;
		}

		public void doLose ()
		{
			state |= State.LOSSING;			
		}

		/// <summary>
		/// Adds bought moves, counts the purchase for analytics, and hands control back through
		/// findMoves, which unlocks or shuffles.
		/// </summary>
		public void addMoreMove (int moves)
		{
			boughtMove++;
			updateMove (moves);
			StartCoroutine (findMoves ());
		}

		void ShowOutOfMovePopup ()
		{
			GameObject gameUI = Utility.FindGameUI();
			if (gameUI)
			{
				Transform popup = PoolBoss.Spawn("Out Of Move Popup", Vector3.zero, Quaternion.identity, gameUI.transform);
				// A spawned popup is reset to unit scale at the UI parent's origin before it is
				// shown.
				popup.GetComponent<RectTransform>().localScale = Vector3.one;
				popup.GetComponent<RectTransform>().localPosition = Vector3.zero;
				popup.GetComponent<OutOfMovePopup>().Show();
			}
		}

		void ShowTargetMessagePopup()
		{
			GameObject gameUI = Utility.FindGameUI();
			if (gameUI)
			{
				Transform popup = PoolBoss.Spawn("Target Message Popup", Vector3.zero, Quaternion.identity, gameUI.transform);
				popup.GetComponent<RectTransform>().localScale = Vector3.one;
				popup.GetComponent<RectTransform>().localPosition = Vector3.zero;
				popup.GetComponent<TargetMessagePopup>().Show();
			}
		}

		void ShowWinMessagePopup ()
		{
			GameObject gameUI = Utility.FindGameUI();
			if (gameUI)
			{
				Transform popup = PoolBoss.Spawn("Win Message Popup", Vector3.zero, Quaternion.identity, gameUI.transform);
				popup.GetComponent<RectTransform>().localScale = Vector3.one;
				popup.GetComponent<RectTransform>().localPosition = Vector3.zero;
				popup.GetComponent<WinMessagePopup>().Show();
			}
		}

		/// <summary>
		/// Removes any open win message popup before showing the final win popup.
		/// </summary>
		void ShowWinPopup ()
		{
			PopupObject winMessagePopup = Rainbow.GameManager.Instance.GetPopupObject(PopupObjectType.WinMessagePopup);
			if (winMessagePopup != null)
			{
				winMessagePopup.Popup.DestroyPopup();
			}

			GameObject gameUI = Utility.FindGameUI();
			if (gameUI)
			{
				Transform popup = PoolBoss.Spawn("Win Popup", Vector3.zero, Quaternion.identity, gameUI.transform);
				popup.GetComponent<RectTransform>().localScale = Vector3.one;
				popup.GetComponent<RectTransform>().localPosition = Vector3.zero;
				popup.GetComponent<WinPopup>().Show();
			}
		}

		void ShowNoMatchesPopup ()
		{
			GameObject gameUI = Utility.FindGameUI();
			if (gameUI)
			{
				Transform popup = PoolBoss.Spawn("No Matches Popup", Vector3.zero, Quaternion.identity, gameUI.transform);
				popup.GetComponent<RectTransform>().localScale = Vector3.one;
				popup.GetComponent<RectTransform>().localPosition = Vector3.zero;
				popup.GetComponent<NoMatchesPopup>().Show();
			}
		}


	}
}
