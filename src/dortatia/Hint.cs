/*
 * Finds, shows and hides a move hint on the Board singleton, and shuffles the board's bonus items.
 * findMoves scans every movable cell with its right and lower neighbours, scores each swap with
 * calcWeightOfMove, and keeps the best pair in hint1 and hint2 for showHint and hideHint to use.
 * Scoring swaps the two items, measures the lines and squares they would form through calcMatch,
 * then swaps them back, so the board ends unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

namespace dortatia {
    public class Hint : MonoBehaviour {
        /// <summary>
        /// Score of a swap that forms nothing; also the starting best score in findMoves.
        /// </summary>
        const int NO_MATCH = 0;
        bool showing = false;

        /// <summary>
        /// Both points start outside the board, so showHint and hideHint do nothing until findMoves
        /// has chosen a pair.
        /// </summary>
        Board.Vector2Board hint1 = Board.Vector2Board.outSide;
        Board.Vector2Board hint2 = Board.Vector2Board.outSide;

        void Start () {

        }

        void Update () {

        }

        public void showHint () {
            if ( showing || !Board.Instance.isInBoard (hint1.r, hint1.c) || !Board.Instance.isInBoard (hint2.r, hint2.c) ) {
                return;
            }
            showing = true;
            Singleton<SoundManager>.Instance.playHint ();
            
            // Each item is given the board point of the other cell, the place it would move to.
            Board.Instance.items[hint1.r, hint1.c].showHint (Board.transformBoardPoint (hint2.r, hint2.c));
            Board.Instance.items[hint2.r, hint2.c].showHint (Board.transformBoardPoint (hint1.r, hint1.c));
        }

        public void hideHint () {
            if ( !showing || !Board.Instance.isInBoard (hint1.r, hint1.c) || !Board.Instance.isInBoard (hint2.r, hint2.c) ) {
                return;
            }
            showing = false;
            Board.Instance.items[hint1.r, hint1.c].hideHint ();
            Board.Instance.items[hint2.r, hint2.c].hideHint ();
        }

        // shuffle
        public void shuffle (bool buildingMap = false) {
            Board board = Board.Instance;
            Item[,] items = board.items;

            Board.Vector2Board temp;
            List<Board.Vector2Board> points = board.getBonusItems ();
            // Each index is swapped with a random later index (Random.Range excludes its upper
            // bound), so no item stays at its own index. With fewer than two points nothing
            // happens.
            for ( int i = 0 ; i < points.Count - 1 ; i++ ) {
                int j = UnityEngine.Random.Range (i + 1, points.Count);
                board.swapItem (points[i], points[j]);
                // Both swapped items tween over 1 s to the board points of their new cells.
                items[points[i].r, points[i].c].myTransform.DOLocalMove (Board.transformBoardPoint (points[i].r, points[i].c), 1.0f).SetEase (Ease.InOutExpo);
                items[points[j].r, points[j].c].myTransform.DOLocalMove (Board.transformBoardPoint (points[j].r, points[j].c), 1.0f).SetEase (Ease.InOutExpo);

                // The list entries are swapped as well, to follow the board swap.
                temp = points[i];
                points[i] = points[j];
                points[j] = temp;
            }

        }

        // find move
        public bool findMoves () {
            Board board = Board.Instance;
            int rows = board.rows;
            int cols = board.cols;
            int weight;

            int maxCount = NO_MATCH;
            int count = 1;

            // Clears any hint on screen before the hint points are replaced.
            hideHint ();

            for ( int i = 0 ; i < rows ; i++ ) {
                for ( int j = 0 ; j < cols ; j++ ) {
                    if ( !board.canMoveItem (i, j) ) {
                        continue;
                    }
                    // Only the right and lower neighbours are tried, so each adjacent pair is
                    // scored once.
                    if ( board.canMoveItem (i, j + 1) ) {
                        weight = calcWeightOfMove (new Board.Vector2Board (i, j), new Board.Vector2Board (i, j + 1));
                        // Reservoir-style tie break: the n-th equal pair replaces the stored one
                        // with chance about 1/n, so equal moves are picked at random. count starts
                        // again when a higher weight is found.
                        if ( weight > maxCount || (weight == maxCount && UnityEngine.Random.Range (0, ++count) == 0) ) {
                            if ( weight > maxCount ) count = 1;
                            maxCount = weight;
                            hint1 = new Board.Vector2Board (i, j);
                            hint2 = new Board.Vector2Board (i, j + 1);
                        }
                    }

                    if ( board.canMoveItem (i + 1, j) ) {
                        weight = calcWeightOfMove (new Board.Vector2Board (i, j), new Board.Vector2Board (i + 1, j));
                        if ( weight > maxCount || (weight == maxCount && UnityEngine.Random.Range (0, ++count) == 0) ) {
                            if ( weight > maxCount ) count = 1;
                            maxCount = weight;
                            hint1 = new Board.Vector2Board (i, j);
                            hint2 = new Board.Vector2Board (i + 1, j);
                        }
                    }

                }
            }

            // A zero-weight pair can still be stored through the tie break, so hint1 and hint2 may
            // be set even when false is returned.
            return maxCount > 0;
        }

        // calc weight
        public int calcWeightOfMove (Board.Vector2Board p1, Board.Vector2Board p2) {
            Board board = Board.Instance;
            Item[,] items = board.items;

            // Two specials, or a bomb or colored bomb next to a fruit in either order, score 500,
            // which is above any plain line.
            if ( items[p1.r, p1.c].isSpecial () && items[p2.r, p2.c].isSpecial ()
                || items[p1.r, p1.c].getSpecial () == Item.Special.COLORED_BOMB && items[p2.r, p2.c].isFruit ()
                || items[p1.r, p1.c].getSpecial () == Item.Special.BOMB && items[p2.r, p2.c].isFruit ()
                || items[p2.r, p2.c].getSpecial () == Item.Special.COLORED_BOMB && items[p1.r, p1.c].isFruit ()
                || items[p2.r, p2.c].getSpecial () == Item.Special.BOMB && items[p1.r, p1.c].isFruit () ) {
                return 500;
            }

            // Swapped for the test, then swapped back so the board is left as it was.
            board.swapItem (p1, p2);
            int count1 = calcMatch (p1);
            int count2 = calcMatch (p2);
            board.swapItem (p1, p2);

            // Sum over both cells, e.g. a line of three at p2 and nothing at p1 gives 3.
            return count1 + count2;
        }


        // calc weight of point
        private int calcMatchHorz (Board.Vector2Board p) {
            // Walks the row index r up and down from p while the column stays fixed.
            Board board = Board.Instance;
            int rows = board.rows;

            // match horizontal
            int count = 1;
            int i = p.r + 1;
            int j = p.c;
            while ( i < rows && board.itemCanMatch (p.r, p.c, i, j) ) {
                i++;
            }
            // i stops on the first row that does not match: with p.r = 4 and rows 5 and 6
            // matching, i ends at 7 and 7 - 4 - 1 = 2 is added, giving 3.
            count += i - p.r - 1;

            i = p.r - 1;
            while ( i >= 0 && board.itemCanMatch (p.r, p.c, i, j) ) {
                i--;
            }
            count += p.r - i - 1;

            return count;
        }

        /// <summary>
        /// Walks the column index c both ways from p while the row stays fixed, and counts the same
        /// way.
        /// </summary>
        private int calcMatchVert (Board.Vector2Board p) {
            Board board = Board.Instance;
            int cols = board.cols;

            // match vertical
            int count = 1;
            int i = p.r;
            int j = p.c + 1;
            while ( j < cols && board.itemCanMatch (p.r, p.c, i, j) ) {
                j++;
            }

            count += j - p.c - 1;

            j = p.c - 1;
            while ( j >= 0 && board.itemCanMatch (p.r, p.c, i, j) ) {
                j--;
            }
            count += p.c - j - 1;

            return count;
        }

        /// <summary>
        /// True when p is a corner of a 2x2 block of matching items; the four checks cover the four
        /// blocks that contain p.
        /// </summary>
        private bool calcMatchSquare (Board.Vector2Board p) {
            Board board = Board.Instance;
            if ( board.itemCanMatch (p.r, p.c, p.r + 1, p.c) && board.itemCanMatch (p.r, p.c, p.r + 1, p.c + 1) && board.itemCanMatch (p.r, p.c, p.r, p.c + 1) ) {
                return true;
            }
            if ( board.itemCanMatch (p.r, p.c, p.r, p.c + 1) && board.itemCanMatch (p.r, p.c, p.r - 1, p.c + 1) && board.itemCanMatch (p.r, p.c, p.r - 1, p.c) ) {
                return true;
            }
            if ( board.itemCanMatch (p.r, p.c, p.r - 1, p.c) && board.itemCanMatch (p.r, p.c, p.r - 1, p.c - 1) && board.itemCanMatch (p.r, p.c, p.r, p.c - 1) ) {
                return true;
            }
            if ( board.itemCanMatch (p.r, p.c, p.r, p.c - 1) && board.itemCanMatch (p.r, p.c, p.r + 1, p.c - 1) && board.itemCanMatch (p.r, p.c, p.r + 1, p.c) ) {
                return true;
            }

            return false;
        }

        public int calcMatch (Board.Vector2Board p) {
            Board board = Board.Instance;
            // A cell whose item cannot match scores nothing.
            if ( !board.itemCanMatch (p.r, p.c) ) {
                return NO_MATCH;
            }

            // match horizontal
            int countHorz = calcMatchHorz (p);

            // match vertical
            int countVert = calcMatchVert (p);

            // Shapes are ranked: a run of 5 scores 300; a run of 4, two crossing runs of 3 or a
            // 2x2 square score 100. Otherwise the longer run scores its length if it is at least
            // 3, else 0. Runs of 3 and 2 give 3; runs of 3 and 3 give 100.
            if ( countHorz >= 5 || countVert >= 5 ) {
                return 300;
            }
            if ( countHorz >= 4 || countVert >= 4 ) {
                return 100;
            }
            if ( countHorz >= 3 && countVert >= 3 ) {
                return 100;
            }

            if ( calcMatchSquare (p) ) {
                return 100;
            }

            return countHorz >= 3 || countVert >= 3 ? Mathf.Max (countHorz, countVert) : 0;
        }


    }
}
