/*
 * Applies the chosen booster to a board cell and keeps the booster toggles, stock counts and
 * counter widgets in step. A toggle handler checks the stock in Rainbow.GameManager. With stock it
 * records the booster in activatedBooster; without stock it opens a purchase popup and turns the
 * toggle back off. doBooster reads activatedBooster, marks cells through Board.markMatched, spends
 * one unit and refreshes the widget. It ends by clearing activatedBooster and every toggle.
 */
using System;
using System.Collections.Generic;
using DarkTonic.PoolBoss;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Rainbow;
using TMPro;
using Facebook.Unity;

namespace dortatia
{
	public class BoosterManager : MonoBehaviour
	{
		/// <summary>
		/// Set in Awake by the first instance to wake; later instances destroy themselves and leave
		/// it unchanged.
		/// </summary>
		public static BoosterManager Instance = null;

		public enum BoosterType
		{
			NONE,
			HAMMER,
			HORIZONTAL,
			VERTICAL,
		}
		/// <summary>
		/// Base value passed to Board.markMatched for each cell a booster hits; row and column
		/// boosters add 30 per cell of distance from the given cell.
		/// </summary>
		private const int MAX_MATCHES = 64;

		/// <summary>
		/// NONE makes doBooster skip all three branches and only reset the toggles.
		/// </summary>
		public BoosterType activatedBooster = BoosterType.NONE;
		/// <summary>
		/// Handlers index this list as 0 hammer, 1 horizontal and 2 vertical, so it needs at least
		/// three entries in that order.
		/// </summary>
		public List<Toggle> boosters = new List<Toggle>();

		// Use this for initialization
		void Awake ()
		{
			if (Instance == null) {
				
				Instance = this;

			} else if (Instance != null) {
				
				Destroy (gameObject);
			}
		}

		void Start ()
		{
				
		}
	
		// Update is called once per frame
		void Update ()
		{
		}

		public bool isActiveBooster()
		{
			return activatedBooster != BoosterType.NONE;
		}

		public BoosterType getActivatedBooster()
		{
			return activatedBooster;
		}

		/// <summary>
		/// Runs at most one branch, chosen by activatedBooster, at cell (r, c). Each branch spends
		/// one unit, extends the use log and refreshes its widget before the shared reset at the
		/// end.
		/// </summary>
		public void doBooster (int r, int c)
		{
			Board board = Board.Instance;
			int rows = board.rows;
			int cols = board.cols;

			if (activatedBooster == BoosterType.HAMMER) {
				board.markMatched(r, c, MAX_MATCHES);
				// Lowers the stock but never below zero, then stores the new count through
				// SetSingleBooster.
				Rainbow.GameManager.Instance.SingleBooster = (Rainbow.GameManager.Instance.SingleBooster > 0) ? Rainbow.GameManager.Instance.SingleBooster - 1 : 0;
				Rainbow.GameManager.Instance.SetSingleBooster (Rainbow.GameManager.Instance.SingleBooster);

				SoundManager.Instance.playBoosterSingle();

				// Builds a pipe-separated log: an empty log becomes "Hammer", and a later vertical
				// use makes it "Hammer|Vert".
				if (board.usedBooster != String.Empty) {
					board.usedBooster += "|";
				}
				board.usedBooster += "Hammer";

				GameObject singleBooster = Utility.FindSingleBoosterUI();
				//update text in singleBooster;
				if (singleBooster) {
					// With stock left the widget shows the count; at zero it hides the count and
					// shows the buy button. If the widget is not found, the UI is unchanged.
					if (Rainbow.GameManager.Instance.SingleBooster > 0) {
						singleBooster.GetComponent<BoosterUiManager> ().BuyItem.SetActive (false);
						singleBooster.GetComponent<BoosterUiManager> ().NumberBlock.SetActive (true);
						singleBooster.GetComponent<BoosterUiManager> ().NumberText.text = Rainbow.GameManager.Instance.SingleBooster.ToString ();
					} else {
						singleBooster.GetComponent<BoosterUiManager> ().BuyItem.SetActive (true);
						singleBooster.GetComponent<BoosterUiManager> ().NumberBlock.SetActive (false);
					}
				}
			} else if (activatedBooster == BoosterType.HORIZONTAL) {
                StartCoroutine (EffectManager.Instance.showStripedHorz (0, Board.transformBoardWorld (r, c)));
				for (int x = 0; x < cols; x++) {
					// Marks every cell in row r with a value that grows with distance from column
					// c: for c = 3, column 0 gets 154, column 3 gets 64 and column 4 gets 94.
					board.markMatched (r, x, MAX_MATCHES + (Mathf.Abs (x - c) * 30));
				}
				Rainbow.GameManager.Instance.HorizontalBooster = (Rainbow.GameManager.Instance.HorizontalBooster > 0) ? Rainbow.GameManager.Instance.HorizontalBooster - 1 : 0;
				Rainbow.GameManager.Instance.SetHorizontalBooster (Rainbow.GameManager.Instance.HorizontalBooster);

				SoundManager.Instance.playBoosterRow();

				if (board.usedBooster != String.Empty) {
					board.usedBooster += "|";
				}
				board.usedBooster += "Horz";

				GameObject horizontalBooster = Utility.FindHorizontalBoosterUI();
				//update text in horizontalBooster;
				if (horizontalBooster) {
					if (Rainbow.GameManager.Instance.HorizontalBooster > 0) {
						horizontalBooster.GetComponent<BoosterUiManager> ().BuyItem.SetActive (false);
						horizontalBooster.GetComponent<BoosterUiManager> ().NumberBlock.SetActive (true);
						horizontalBooster.GetComponent<BoosterUiManager> ().NumberText.text = Rainbow.GameManager.Instance.HorizontalBooster.ToString ();
					} else {
						horizontalBooster.GetComponent<BoosterUiManager> ().BuyItem.SetActive (true);
						horizontalBooster.GetComponent<BoosterUiManager> ().NumberBlock.SetActive (false);
					}
				}
			} else if (activatedBooster == BoosterType.VERTICAL) {
                StartCoroutine (EffectManager.Instance.showStripedVert (0, Board.transformBoardWorld (r, c)));
				for (int x = 0; x < rows; x++) {
					// Same pattern down column c, measured from row r: for r = 2, row 0 gets 124
					// and row 2 gets 64.
					board.markMatched (x, c, MAX_MATCHES + (Mathf.Abs (x - r) * 30));
				}
				Rainbow.GameManager.Instance.VerticalBooster = (Rainbow.GameManager.Instance.VerticalBooster > 0) ? Rainbow.GameManager.Instance.VerticalBooster - 1 : 0;
				Rainbow.GameManager.Instance.SetVerticalBooster (Rainbow.GameManager.Instance.VerticalBooster);

				SoundManager.Instance.playBoosterRow();

				if (board.usedBooster != String.Empty) {
					board.usedBooster += "|";
				}
				board.usedBooster += "Vert";

				GameObject verticalBooster = Utility.FindVerticalBoosterUI();
				//update text in verticalBooster;
				if (verticalBooster) {
					if (Rainbow.GameManager.Instance.VerticalBooster > 0) {
						verticalBooster.GetComponent<BoosterUiManager> ().BuyItem.SetActive (false);
						verticalBooster.GetComponent<BoosterUiManager> ().NumberBlock.SetActive (true);
						verticalBooster.GetComponent<BoosterUiManager> ().NumberText.text = Rainbow.GameManager.Instance.VerticalBooster.ToString ();
					} else {
						verticalBooster.GetComponent<BoosterUiManager> ().BuyItem.SetActive (true);
						verticalBooster.GetComponent<BoosterUiManager> ().NumberBlock.SetActive (false);
					}
				}
			}

			// Runs on every call, even with no booster active, so one activation is spent by at
			// most one call.
			activatedBooster = BoosterType.NONE;
			for (int i = 0; i < boosters.Count; i++) {
				boosters [i].isOn = false;
			}
		}

		/// <summary>
		/// Switching any booster off clears activatedBooster whatever type was active.
		/// </summary>
		public void onBoosterChange (BoosterType boosterType, bool activated)
		{
			if (activated) {
				activatedBooster = boosterType;
			} else {
				activatedBooster = BoosterType.NONE;
			}
		}

		public void onHammerChange (bool activated)
		{
			// With stock, the toggle state is passed on as it is. Without stock, switching on
			// opens the purchase popup and resets the toggle, and switching off does nothing.
			if (Rainbow.GameManager.Instance.SingleBooster > 0) {
				SoundManager.Instance.playButtonClick ();
				onBoosterChange (BoosterType.HAMMER, activated);
				return;
			} else if (activated == true) {
				ShowSingleBoosterPopup ();
				boosters [0].GetComponent<Toggle> ().isOn = false;
			}
		}

		public void onHorizontalChange (bool activated)
		{
			if (Rainbow.GameManager.Instance.HorizontalBooster > 0) {
				SoundManager.Instance.playButtonClick ();
				onBoosterChange (BoosterType.HORIZONTAL, activated);
				return;
			} else if (activated == true) {
				ShowHorizontalBoosterPopup ();
				boosters [1].GetComponent<Toggle> ().isOn = false;
			}
		}

		public void onVerticalChange (bool activated)
		{
			if (Rainbow.GameManager.Instance.VerticalBooster > 0) {
				SoundManager.Instance.playButtonClick ();
				onBoosterChange (BoosterType.VERTICAL, activated);
				return;
			} else if (activated == true) {
				ShowVerticalBoosterPopup ();
				boosters [2].GetComponent<Toggle> ().isOn = false;
			}
		}

		void ShowSingleBoosterPopup ()
		{
			GameObject gameUI = Utility.FindGameUI ();
			if (gameUI) {
				// Spawns the pooled popup under the game UI at normal scale and centred; if no
				// game UI is found, no popup appears.
				Transform boosterPopup = PoolBoss.Spawn ("Single Booster Popup", Vector3.zero, Quaternion.identity, gameUI.transform);
				boosterPopup.GetComponent<RectTransform> ().localScale = Vector3.one;
				boosterPopup.GetComponent<RectTransform> ().localPosition = Vector3.zero;
				boosterPopup.GetComponent<BoosterPopup> ().Show ();
			}
		}

		void ShowHorizontalBoosterPopup ()
		{
			GameObject gameUI = Utility.FindGameUI ();
			if (gameUI) {
				Transform boosterPopup = PoolBoss.Spawn ("Horizontal Booster Popup", Vector3.zero, Quaternion.identity, gameUI.transform);
				boosterPopup.GetComponent<RectTransform> ().localScale = Vector3.one;
				boosterPopup.GetComponent<RectTransform> ().localPosition = Vector3.zero;
				boosterPopup.GetComponent<BoosterPopup> ().Show ();
			}
		}

		void ShowVerticalBoosterPopup ()
		{
			GameObject gameUI = Utility.FindGameUI ();
			if (gameUI) {
				Transform boosterPopup = PoolBoss.Spawn ("Vertical Booster Popup", Vector3.zero, Quaternion.identity, gameUI.transform);
				boosterPopup.GetComponent<RectTransform> ().localScale = Vector3.one;
				boosterPopup.GetComponent<RectTransform> ().localPosition = Vector3.zero;
				boosterPopup.GetComponent<BoosterPopup> ().Show ();
			}
		}
	}
}
