/*
 * Resolves a swap of two special items. doSpecialCombos orders the pair by their special values,
 * picks one combination routine from the two specials, and that routine works on the shared Board
 * through markMatched, change and setCrushingTime while starting matching effects and sounds.
 * Times passed to the board are in milliseconds, so each cell is crushed or recoloured when its
 * effect reaches it. Many scheduled times are the MAX_MATCHES base plus a 50 ms step per target, a
 * 30 ms step per cell of distance from the centre, or a flight time from an effect's
 * getEstimateTime. After the routine returns, both swapped items become normal items of their own
 * types.
 */
using System.Collections.Generic;
using UnityEngine;

namespace dortatia
{
	public class SpecialCombinations : MonoBehaviour
	{
		public Board board;
		/// <summary>
		/// Added as a fixed base, in milliseconds, to most match times scheduled here;
		/// combineSpecialBombBomb and the -1 marks do not use it.
		/// </summary>
		private const int MAX_MATCHES = 64;
		// Use this for initialization
		void Start()
		{

		}

		// Update is called once per frame
		void Update()
		{

		}

		/// <summary>
		/// Expects both cells to hold items; the match state is reset and both swapped cells are
		/// marked with -1 before the chosen routine adds its own cells.
		/// </summary>
		public void doSpecialCombos(Board.Vector2Board p1, Board.Vector2Board p2)
		{
			Item item1 = board.items[p1.r, p1.c];
			Item item2 = board.items[p2.r, p2.c];
			// secondCell always keeps the original second cell; several combos use it as the centre even
			// after p1 and p2 are swapped.
			Board.Vector2Board secondCell = p2;

			board.resetMatches();
			board.markMatched(p1.r, p1.c, -1);
			board.markMatched(p2.r, p2.c, -1);

			// sort by rules
			if (item1.getSpecial() < item2.getSpecial())
			{
				// After this swap item1 and p1 hold the item whose special compares greater or
				// equal, so each rule below only tests one ordering and a pair reaches the same
				// branch whichever of its cells was p1.
				Item temp = item2;
				item2 = item1;
				item1 = temp;
				// p2 takes the old p1 before p1 is overwritten from secondCell, the saved copy of
				// the old p2.
				p2 = p1;
				p1 = secondCell;
			}

			Item.Special s1 = item1.getSpecial();
			Item.Special s2 = item2.getSpecial();
			// Branches are tested in order and the first that fits wins, so a COLORED_BOMB with a
			// BOMB ends here and never reaches the BOMB branches below.
			if (s1 == Item.Special.COLORED_BOMB && (s2 == Item.Special.COLORED_BOMB || s2 == Item.Special.BOMB))
			{
				combineSpecialBombBomb(p1.r, p1.c);
			}
			else if (s2 == Item.Special.BOMB)
			{
				// Reached only when s2 is BOMB and s1 is not COLORED_BOMB.
				combineBombBomb(p1.r, p1.c);
			}
			else if (s1 == Item.Special.COLORED_BOMB)
			{
				combineColorBomb(p1.r, p1.c, item1, item2);
			}
			else if (s1 == Item.Special.BOMB)
			{
				combineBomb(p1.r, p1.c, item1, item2);
			}
			else if (s2 == Item.Special.SQUARED)
			{
				combineSquareSquare(secondCell.r, secondCell.c);
			}
			else if (s1 == Item.Special.SQUARED)
			{
				combineSquare(p1.r, p1.c, p2.r, p2.c);
			}
			else if (s2 == Item.Special.CROSSWISE || (s1 == Item.Special.CROSSWISE && s2 == Item.Special.WRAPPED))
			{
				combineCrosswiseBig(secondCell.r, secondCell.c);
			}
			else if (s1 == Item.Special.CROSSWISE)
			{
				combineCrosswise(secondCell.r, secondCell.c);
			}
			else if (s2 == Item.Special.WRAPPED)
			{
				combineWrappedBig(p1.r, p1.c, p2.r, p2.c);
			}
			else if (s1 == Item.Special.WRAPPED)
			{
				// item2 is the partner of the WRAPPED item; combineWrappedCross treats any special
				// other than STRIPED_H as vertical.
				combineWrappedCross(secondCell.r, secondCell.c, item2);
			}
			else
			{
				combineCross(secondCell.r, secondCell.c);
			}
			
			// Both items keep their types and lose their specials only after the routine has
			// scheduled all its work.
			item1.change(item1.getType(), Item.Special.NORMAL);
			item2.change(item2.getType(), Item.Special.NORMAL);
		} //doSpecialCombos

		/// <summary>
		/// Recolours every matchable fruit except the centre to the centre item's type, keeping
		/// each one's special. Cells are visited bottom row first, left to right, each starting 50
		/// ms after the previous, and change when the particle lands: the third target starts at
		/// 100 ms and, four world units away, lands after 0.35 + sqrt(4) * 0.1 = 0.55 s, so it
		/// changes at 650 ms.
		/// </summary>
		private void combineSpecialBombBomb(int r, int c)
		{
			int rows = board.rows;
			int cols = board.cols;
			Item[,] items = board.items;
			Tile[,] tiles = board.tiles;

			int delay = 0;
			
			for (int i = rows - 1; i >= 0; --i)
			{
				for (int j = 0; j < cols; ++j)
				{
					if (tiles[i, j].canMatch() && items[i, j] != null && items[i, j].isFruit())
					{
						if (i != r || j != c)
						{
							int itemDelay = delay +
							                (int) (SpecialColor.getEstimateTime(Board.transformBoardWorld(r, c),
								                Board.transformBoardWorld(i, j)) * 1000);;
							items[i, j].change(items[r, c].getType(), items[i, j].getSpecial(), itemDelay);
							StartCoroutine(EffectManager.Instance.showSpecialColor(
								delay,
								Board.transformBoardWorld(r, c),
								Board.transformBoardWorld(i, j), 
								items[r, c].type
							));
							Singleton<SoundManager>.Instance.playColoringCandyIdle(delay * 0.001f);

							board.setCrushingTime(itemDelay);

							delay += 50;
						}
					}
				}
			}

			// The centre loses its special at the final delay, one 50 ms step after the last
			// target's start.
			items[r, c].change(items[r, c].getType(), Item.Special.NORMAL, delay);
		}

		/// <summary>
		/// Schedules a match for every matchable fruit except the centre, column by column from the
		/// left and bottom to top within each column, with bolts 50 ms apart. A target is matched
		/// at MAX_MATCHES + its start + 350 ms + the bolt's flight time; the centre at MAX_MATCHES
		/// + the delay reached after the last bolt.
		/// </summary>
		private void combineBombBomb(int r, int c)
		{
			int rows = board.rows;
			int cols = board.cols;
			Item[,] items = board.items;
			Tile[,] tiles = board.tiles;

			int delay = 0;
			
			for (int j = 0; j < cols; ++j)
			{
				for (int i = rows - 1; i >= 0; --i)
				{
					if (tiles[i, j].canMatch() && items[i, j] != null && items[i, j].isFruit())
					{
						if (i != r || j != c)
						{
							int itemDelay = MAX_MATCHES + delay + 350 + (int) (LightningBolt.getEstimateTime(Board.transformBoardWorld(r, c), Board.transformBoardWorld(i, j))*1000);
							board.markMatched(i, j, itemDelay);
							
							StartCoroutine(EffectManager.Instance.showLightningBolt(
								delay,
								Board.transformBoardWorld(r, c),
								Board.transformBoardWorld(i, j)
							));
							Singleton<SoundManager>.Instance.playColorBombIdle(delay * 0.001f);

							delay += 50;
						}
					}
				}
			}

			board.markMatched(r, c, MAX_MATCHES + delay);
		}

		/// <summary>
		/// Recolours every item of the partner's type, found by getItemsByType, to the type of the
		/// item at (r, c), each target starting 50 ms after the previous and changing when its
		/// particle lands. When the partner is special, every target that is not special also takes
		/// the partner's special; targets already special keep their own.
		/// </summary>
		private void combineColorBomb(int r, int c, Item item1, Item item2)
		{
			Item[,] items = board.items;
			
			Item.Type colorBombType = item2.getType();
			
			int delay = 0;

			Item.Special itemSpecial = item2.getSpecial();
			
			List<Board.Vector2Board> targets = board.getItemsByType(colorBombType);
			for (int i = 0; i < targets.Count; ++i)
			{
				int itemDelay = delay + (int) (SpecialColor.getEstimateTime(Board.transformBoardWorld(r, c), Board.transformBoardWorld(targets[i].r, targets[i].c))*1000);
				if (item2.isSpecial() && !items[targets[i].r, targets[i].c].isSpecial())
				{
					if (itemSpecial == Item.Special.STRIPED_H || itemSpecial == Item.Special.STRIPED_V)
					{
						// itemSpecial stays striped once reassigned, so the coin toss is repeated
						// for every following non-special target.
						if (Random.Range(0, 2) == 0)
						{
							itemSpecial = Item.Special.STRIPED_H;
						}
						else
						{
							itemSpecial = Item.Special.STRIPED_V;
						}
					}
					items[targets[i].r, targets[i].c].change(items[r, c].getType(), itemSpecial, itemDelay);
				}
				else
				{
					items[targets[i].r, targets[i].c].change(items[r, c].getType(), items[targets[i].r, targets[i].c].getSpecial(), itemDelay);
				}
				
				StartCoroutine(EffectManager.Instance.showSpecialColor(
					delay,
					Board.transformBoardWorld(r, c),
					Board.transformBoardWorld(targets[i].r, targets[i].c),
					items[r, c].type
				));
				Singleton<SoundManager>.Instance.playColoringCandyIdle(delay * 0.001f);

				board.setCrushingTime(itemDelay);
				
				delay += 50;
			}
		}

		/// <summary>
		/// Matches every item of the partner's type with lightning bolts 50 ms apart. A non-special
		/// target first keeps its type but takes the partner's special (striped drawn at random as
		/// in combineColorBomb) when its bolt lands, and is matched MAX_MATCHES + 250 ms after that
		/// landing, e.g. a bolt starting at 100 ms matches at 64 + 100 + 250 + flight ms.
		/// </summary>
		private void combineBomb(int r, int c, Item item1, Item item2)
		{
			Item[,] items = board.items;

			int delay = 0;
			
			Item.Special itemSpecial = item2.getSpecial();
			List<Board.Vector2Board> targets = board.getItemsByType(item2.getType());
			for (int i = 0; i < targets.Count; ++i)
			{
				if (item2.isSpecial() && !items[targets[i].r, targets[i].c].isSpecial())
				{
					if (itemSpecial == Item.Special.STRIPED_H || itemSpecial == Item.Special.STRIPED_V)
					{
						if (Random.Range(0, 2) == 0)
						{
							itemSpecial = Item.Special.STRIPED_H;
						}
						else
						{
							itemSpecial = Item.Special.STRIPED_V;
						}
					}
					items[targets[i].r, targets[i].c].change(items[targets[i].r, targets[i].c].getType(), itemSpecial, delay + (int) (LightningBolt.getEstimateTime(Board.transformBoardWorld(r, c), Board.transformBoardWorld(targets[i].r, targets[i].c))*1000));
				}
				board.markMatched(targets[i].r, targets[i].c, MAX_MATCHES + delay + 250 + (int) (LightningBolt.getEstimateTime(Board.transformBoardWorld(r, c), Board.transformBoardWorld(targets[i].r, targets[i].c))*1000));
				StartCoroutine(EffectManager.Instance.showLightningBolt(
					delay,
					Board.transformBoardWorld(r, c),
					Board.transformBoardWorld(targets[i].r, targets[i].c)
				));
				Singleton<SoundManager>.Instance.playColorBombIdle(delay * 0.001f);
				delay += 50;
			}
		}

		private void combineSquareSquare(int r, int c)
		{
			// getNeedCrush is called three times, once per rocket, and the rockets set off at 0,
			// 150 and 300 ms to match their sounds. Once no target cell is left, no more rockets fire.
			Board.Vector2Board p = board.getNeedCrush();
			if (p == Board.Vector2Board.outSide) return;
			StartCoroutine(EffectManager.Instance.showRocket(
				0,
				Board.transformBoardWorld(r, c),
				Board.transformBoardWorld(p.r, p.c),
				board.items[r, c].type
			));
			// Each target is matched MAX_MATCHES ms after its rocket lands, so the second one goes
			// at 64 + 150 + flight ms.
			board.markMatched(p.r, p.c, MAX_MATCHES + (int) (Rocket.getEstimateTime(Board.transformBoardWorld(r, c), Board.transformBoardWorld(p.r, p.c))*1000));
			Singleton<SoundManager>.Instance.playSquareIdle(0);
			
			Board.Vector2Board p2 = board.getNeedCrush();
			if (p2 == Board.Vector2Board.outSide) return;
			StartCoroutine(EffectManager.Instance.showRocket(
				150,
				Board.transformBoardWorld(r, c),
				Board.transformBoardWorld(p2.r, p2.c),
				board.items[r, c].type
			));
			board.markMatched(p2.r, p2.c, MAX_MATCHES + 150 + (int) (Rocket.getEstimateTime(Board.transformBoardWorld(r, c), Board.transformBoardWorld(p2.r, p2.c))*1000));
			Singleton<SoundManager>.Instance.playSquareIdle(0.15f);
			
			Board.Vector2Board p3 = board.getNeedCrush();
			if (p3 == Board.Vector2Board.outSide) return;
			StartCoroutine(EffectManager.Instance.showRocket(
				300,
				Board.transformBoardWorld(r, c),
				Board.transformBoardWorld(p3.r, p3.c),
				board.items[r, c].type
			));
			board.markMatched(p3.r, p3.c, MAX_MATCHES + 300 + (int) (Rocket.getEstimateTime(Board.transformBoardWorld(r, c), Board.transformBoardWorld(p3.r, p3.c))*1000));
			Singleton<SoundManager>.Instance.playSquareIdle(0.3f);
		}

		/// <summary>
		/// One rocket flies from the SQUARED item at (r1, c1) to the cell from getNeedCrush, and
		/// the partner's special at (r2, c2) then goes off at that cell as a row, a column, a 3x3
		/// block or both diagonals. t is the landing time plus MAX_MATCHES and line cells add 30 ms
		/// per cell from the landing cell; the sounds subtract MAX_MATCHES again, so they play at
		/// the flight time in seconds.
		/// </summary>
		private void combineSquare(int r1, int c1, int r2, int c2)
		{
			int rows = board.rows;
			int cols = board.cols;

			Board.Vector2Board p = board.getNeedCrush();
			
			if (p == Board.Vector2Board.outSide) return;
			
			Item.Special s = board.items[r2, c2].getSpecial();
			StartCoroutine(EffectManager.Instance.showRocket(
				0, 
				Board.transformBoardWorld(r1, c1),
				Board.transformBoardWorld(p.r, p.c),
				board.items[r1, c1].type
				));
			Singleton<SoundManager>.Instance.playSquareIdle(0);
			int t = MAX_MATCHES + (int) (Rocket.getEstimateTime(Board.transformBoardWorld(r1, c1), Board.transformBoardWorld(p.r, p.c))*1000);
			switch (s)
			{
				case Item.Special.STRIPED_H:
					for (int i = 0; i < cols; ++i)
					{
						board.markMatched(p.r, i, t + Mathf.Abs(i - p.c) * 30);
					}
					StartCoroutine(EffectManager.Instance.showStripedHorz(
						t, 
						Board.transformBoardWorld(p.r, p.c)
					));
					Singleton<SoundManager>.Instance.playStriped((t - MAX_MATCHES)*0.001f);
					break;
				case Item.Special.STRIPED_V:
					for (int i = 0; i < rows; ++i)
					{
						board.markMatched(i, p.c, t + Mathf.Abs(i - p.r) * 30);
					}
					StartCoroutine(EffectManager.Instance.showStripedVert(
						t, 
						Board.transformBoardWorld(p.r, p.c)
					));
					Singleton<SoundManager>.Instance.playStriped((t - MAX_MATCHES)*0.001f);
					break;
				case Item.Special.WRAPPED:
					for (int r = p.r - 1; r <= p.r + 1; ++r)
						for (int c = p.c - 1; c <= p.c + 1; ++c)
						{
							board.markMatched(r, c, t + 30);
						}
					StartCoroutine(EffectManager.Instance.showWrappedExplosion(
						t, 
						Board.transformBoardWorld(p.r, p.c)
					));
					Singleton<SoundManager>.Instance.playExplosion((t - MAX_MATCHES)*0.001f);
					break;
				case Item.Special.CROSSWISE:
					// Row i uses columns i - p.r + p.c and p.r + p.c - i; with p = (3, 2), row 0
					// gives columns -1 and 5, and no column range check is done here.
					for (int i = 0; i < rows; ++i)
					{
						board.markMatched(i, i - p.r + p.c, t + Mathf.Abs(p.r - i) * 30);
					}
					for (int i = 0; i < rows; ++i)
					{
						board.markMatched(i, p.r + p.c - i, t + Mathf.Abs(p.r - i) * 30);
					}
					StartCoroutine(EffectManager.Instance.showCrossWiseExplosion(
						t, 
						Board.transformBoardWorld(p.r, p.c)
					));
					Singleton<SoundManager>.Instance.playStriped((t - MAX_MATCHES)*0.001f);
					break;
			}
			board.markMatched(r1, c1, -1);
			board.markMatched(r2, c2, -1);
		}

		/// <summary>
		/// Clears three-wide bands along both diagonals through (r, c), each row timed by its
		/// distance from r; for r = 4, c = 3 and row 2 the bands are columns 0 to 2 and 4 to 6,
		/// matched at 64 + 2 * 30 = 124 ms.
		/// </summary>
		private void combineCrosswiseBig(int r, int c)
		{
			int rows = board.rows;

			for (int i = 0; i < rows; ++i)
			{
				int time = MAX_MATCHES + Mathf.Abs(r - i) * 30;
				board.markMatched(i, c - r + i - 1, time);
				board.markMatched(i, c - r + i, time);
				board.markMatched(i, c - r + i + 1, time);
				board.markMatched(i, c + r - i - 1, time);
				board.markMatched(i, c + r - i, time);
				board.markMatched(i, c + r - i + 1, time);
			}
			
			StartCoroutine(EffectManager.Instance.showCrossWiseBigExplosion(
				0, 
				Board.transformBoardWorld(r, c)
			));
			Singleton<SoundManager>.Instance.playCrosswiseBig();
		}

		/// <summary>
		/// Marks both diagonals and the full column through (r, c) row by row, timed by row
		/// distance, then the full row timed by column distance, so the blast spreads outward at 30
		/// ms per step.
		/// </summary>
		private void combineCrosswise(int r, int c)
		{
			int rows = board.rows;
			int cols = board.cols;

			for (int i = 0; i < rows; ++i)
			{
				int time = MAX_MATCHES + Mathf.Abs(r - i) * 30;
				board.markMatched(i, c - r + i, time);
				board.markMatched(i, c + r - i, time);
				board.markMatched(i, c, time);
			}

			for (int i = 0; i < cols; ++i)
			{
				board.markMatched(r, i, MAX_MATCHES + Mathf.Abs(c - i) * 30);
			}
			
			StartCoroutine(EffectManager.Instance.showCrossWiseExplosion(
				0, 
				Board.transformBoardWorld(r, c)
			));
			StartCoroutine(EffectManager.Instance.showStripedHorz(
				0, 
				Board.transformBoardWorld(r, c)
			));
			StartCoroutine(EffectManager.Instance.showStripedVert(
				0, 
				Board.transformBoardWorld(r, c)
			));
			Singleton<SoundManager>.Instance.playCrosswiseBig();
		}

		/// <summary>
		/// Marks a 5x5 block around each of the two cells, timed by Manhattan distance from that
		/// block's centre: a corner at offset (2, 2) goes at 64 + 4 * 30 = 184 ms. Cells where the
		/// blocks overlap are marked once per block.
		/// </summary>
		private void combineWrappedBig(int r1, int c1, int r2, int c2)
		{
			for (int i = -2; i <= 2; ++i)
			for (int j = -2; j <= 2; ++j)
			{
				board.markMatched(r1 + i, c1 + j, MAX_MATCHES + (Mathf.Abs(i) + Mathf.Abs(j)) * 30);
				board.markMatched(r2 + i, c2 + j, MAX_MATCHES + (Mathf.Abs(i) + Mathf.Abs(j)) * 30);
			}
			
			StartCoroutine(EffectManager.Instance.showWrappedExplosion(
				0, 
				Board.transformBoardWorld(r1, c1)
			));
			StartCoroutine(EffectManager.Instance.showWrappedExplosion(
				0, 
				Board.transformBoardWorld(r2, c2)
			));
			Singleton<SoundManager>.Instance.playWrappedBig();
		}

		/// <summary>
		/// Clears three adjacent full rows for STRIPED_H, or three full columns otherwise, centred
		/// on (r, c), 30 ms later per cell along the line from the centre; the neighbouring lines
		/// are not range-checked here.
		/// </summary>
		private void combineWrappedCross(int r, int c, Item item)
		{
			int rows = board.rows;
			int cols = board.cols;
			Item.Special s = item.getSpecial();
			
			if (s == Item.Special.STRIPED_H)
			{
				for (int i = 0; i < cols; ++i)
				{
					int t = MAX_MATCHES + Mathf.Abs(i - c) * 30;
					board.markMatched(r - 1, i, t);
					board.markMatched(r    , i, t);
					board.markMatched(r + 1, i, t);
				}
				
				StartCoroutine(EffectManager.Instance.showStripedHorz(
					0, 
					Board.transformBoardWorld(r - 1, c)
				));
				StartCoroutine(EffectManager.Instance.showStripedHorz(
					0, 
					Board.transformBoardWorld(r, c)
				));
				StartCoroutine(EffectManager.Instance.showStripedHorz(
					0, 
					Board.transformBoardWorld(r + 1, c)
				));
			}
			else // STRIPED_V
			{
				for (int i = 0; i < rows; ++i)
				{
					int t = MAX_MATCHES + Mathf.Abs(i - r) * 30;
					board.markMatched(i, c - 1, t);
					board.markMatched(i, c    , t);
					board.markMatched(i, c + 1, t);
				}
				
				StartCoroutine(EffectManager.Instance.showStripedVert(
					0, 
					Board.transformBoardWorld(r, c - 1)
				));
				StartCoroutine(EffectManager.Instance.showStripedVert(
					0, 
					Board.transformBoardWorld(r, c)
				));
				StartCoroutine(EffectManager.Instance.showStripedVert(
					0, 
					Board.transformBoardWorld(r, c + 1)
				));
			}
			Singleton<SoundManager>.Instance.playCrosswiseBig();
		}

		/// <summary>
		/// Marks the whole column and row through (r, c), 30 ms per cell of distance, so a cell
		/// three steps away goes at 64 + 90 = 154 ms.
		/// </summary>
		private void combineCross(int r, int c)
		{
			int rows = board.rows;
			int cols = board.cols;

			for (int i = 0; i < rows; ++i)
			{
				board.markMatched(i, c, MAX_MATCHES + Mathf.Abs(i - r) * 30);
			}
			for (int i = 0; i < cols; ++i)
			{
				board.markMatched(r, i, MAX_MATCHES + Mathf.Abs(i - c) * 30);
			}
						
			StartCoroutine(EffectManager.Instance.showStripedHorz(
				0, 
				Board.transformBoardWorld(r, c)
			));
			StartCoroutine(EffectManager.Instance.showStripedVert(
				0, 
				Board.transformBoardWorld(r, c)
			));
			Singleton<SoundManager>.Instance.playCrosswiseBig();
		}
	}
}
