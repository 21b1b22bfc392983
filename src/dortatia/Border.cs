/*
 * Builds the look of one board cell: a dark or light background, up to four corner border pieces
 * chosen by which neighbouring cells are in play, and a port sprite when the tile has a port
 * count.
 */
using UnityEngine;
using Rainbow;

namespace dortatia
{
	public class Border : MonoBehaviour
	{
		/// <summary>
		/// The eight neighbour offsets run in ring order, so any three consecutive entries,
		/// wrapping with % 8, give one corner's side, diagonal and side neighbours.
		/// </summary>
		private static readonly int[] neighbourRow = new int[]{ -1, -1, 0, 1, 1, 1, 0, -1 };
		private static readonly int[] neighbourCol = new int[]{ 0, -1, -1, -1, 0, 1, 1, 1 };
        private static readonly string[] borderName = new string[]{ "BorderBottomLeft", "BorderTopLeft", "BorderTopRight", "BorderBottomRight" };
		private static readonly float[] pivotX = new float[]{ -0.5f, -0.5f, 0.5f, 0.5f };
		private static readonly float[] pivotY = new float[]{ -0.5f, 0.5f, 0.5f, -0.5f };
		private static readonly string[] backgroundName = new string[]{ "CellDark", "CellLight" };

        public SpriteRenderer portSpriteRenderer;

        // Use this for initialization
        void Start ()
		{
				
		}
	
		// Update is called once per frame
		void Update ()
		{
		}

		public void draw (int r, int c, int bgNumber)
		{
			// bgNumber selects from backgroundName, so only 0 or 1 are valid.
			GameObject background = Instantiate (Resources.Load ("Prefabs/Borders/" + backgroundName [bgNumber])) as GameObject;
			background.transform.SetParent (transform);
			background.transform.localPosition = new Vector2 (0, 0);
		    for (int i = 0; i < 4; i++) {
		        int cornerMask = getCornerMask (r, c, i * 2);

                // Mask 7 means all three neighbours are in play, so no piece is drawn. Other
                // values pick a prefab: corner 1 with mask 3 loads BorderTopLeft3.
                if (cornerMask < 7)
		        {
			        GameObject border = Instantiate(Resources.Load("Prefabs/Borders/" + borderName[i] + cornerMask)) as GameObject;
                    border.transform.SetParent(transform);
                    border.transform.localPosition = new Vector2(pivotX[i] * Configuration.Instance.ITEM_WIDTH, pivotY[i] * Configuration.Instance.ITEM_HEIGHT);
                }
            }

            int portCounter = Board.Instance.tiles[r, c].getPortCounter();
            if (portCounter > 0) {
                // portSprite is indexed from 0, so a port count of 1 uses the first sprite.
                portSpriteRenderer.sprite = Configuration.Instance.portSprite[portCounter - 1];
            } else {
                Destroy(portSpriteRenderer.gameObject);
            }
        }

		private int getCornerMask (int r, int c, int k)
		{
			int res = 0;
			Board board = Board.Instance;
			for (int i = k; i < k + 3; i++) {
				int x = r + neighbourRow [i % 8];
				int y = c + neighbourCol [i % 8];
				if (board.isInBoard (x, y) && !board.tiles [x, y].isThrowing () && !board.tiles [x, y].isNone ()) {
					// Bit 0 is the first neighbour checked, bit 2 the last, giving masks 0 to 7.
					res |= (1 << (i - k));
				}
			}
			return res;
		}
	}
}
