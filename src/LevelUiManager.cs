/*
 * Sets up one level button on the map. The level number comes from the button's position among its
 * siblings, and the level type comes from the game manager's LevelTypes list. Comparing the level
 * with the game manager's OpenLevel gives the button a locked, active or complete state. That
 * state and the level type choose the button sprite, and the saved star count decides which star
 * image is shown. A click stores the level, star and type on the game manager, then opens the
 * level target popup.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using System;
using DarkTonic.PoolBoss;

public class LevelUiManager : MonoBehaviour {
	public int Level;

	public List<RawImage> StarImages = new List<RawImage>();
	public int Star;

	public LevelType Type;

	public List<Sprite> ChocolateSprites = new List<Sprite>();
	public List<Sprite> FightingSprites = new List<Sprite>();
	public List<Sprite> IceCreamSprites = new List<Sprite>();
	public List<Sprite> OrderSprites = new List<Sprite>();

	public LevelStatus Status;
	private int mOpenLevel;

	public GameObject Button;
	public TextMeshProUGUI LevelTextMeshPro;

	void Start () {
		HandleUi();
	}

	public void HandleUi() {
		// The level is the button's index under its parent, so the order in the hierarchy decides
		// which level each button opens.
		Level = transform.GetSiblingIndex();
		mOpenLevel = Rainbow.GameManager.Instance.OpenLevel;

		LevelTextMeshPro.SetText(Level.ToString());
		Type = LoadType();

		HandleStatus();
		HandleStar();
	}

	private LevelType LoadType() {
		// LevelTypes is read with a one-based level, so level 3 reads LevelTypes[2]; a level past
		// the end of the list gets None.
		if (Level <= Rainbow.GameManager.Instance.LevelTypes.Count) {
			return Rainbow.GameManager.Instance.LevelTypes[Level - 1];	
		} else {
			return LevelType.None;
		}
	}
	private void HandleStatus() {
		// With OpenLevel 4, level 6 and above are locked, level 5 is active and playable, and
		// levels 1 to 4 are complete and can still be replayed.
		if (mOpenLevel + 1 < Level) {
			Status = LevelStatus.Lock;
			Button.GetComponent<Button>().interactable = false;
		}
		else if (mOpenLevel + 1 == Level) { 
			Status = LevelStatus.Active;
			Button.GetComponent<Button>().interactable = true;
		}
		else {
			Status = LevelStatus.Complete;
			Button.GetComponent<Button>().interactable = true;
		}
		// Type and Status must be set before this line, because GetSprite reads both.
		Button.GetComponent<Button>().image.sprite = GetSprite();
	}

	private void HandleStar() {
		Star = Rainbow.GameManager.Instance.GetLevelStar(Level);
		foreach (RawImage starImage in StarImages) {
			starImage.gameObject.SetActive(false);
		}
		// Only the image at index Star - 1 is shown, so Star 2 shows StarImages[1] alone; any
		// count outside 1 to 3 leaves every star hidden.
		if (Star >= 1 && Star <= 3) {
			StarImages[Star - 1].gameObject.SetActive(true);
		}
	}

	private Sprite GetSprite() {
		List<Sprite> sprites = new List<Sprite>();
		if (Type == LevelType.Chocolate) {
			sprites = ChocolateSprites;
		} else if (Type == LevelType.Fighting) {
			sprites = FightingSprites;
		} else if (Type == LevelType.IceCream) {
			sprites = IceCreamSprites;
		} else if (Type == LevelType.Order) {
			sprites = OrderSprites;
		} else if (Type == LevelType.None) {
			// The None type uses the Order sprites.
			sprites = OrderSprites;
		}
		// Each sprite list is indexed by status: 0 for active, 1 for complete and 2 for locked, so
		// each list needs three entries.
		if (Status == LevelStatus.Active) {
			return sprites[0];
		} else if (Status == LevelStatus.Complete) {
			return sprites[1];
		} else if (Status == LevelStatus.Lock) {
			return sprites[2];
		}
		return null;
	}

	public void LevelButtonOnClick() {
		dortatia.Singleton<dortatia.SoundManager>.Instance.playButtonClick();

		Rainbow.GameManager.Instance.SetPlayingLevelInfo(Level, Star, Type);
		GameObject canvas = Rainbow.Utility.FindCanvas();
		if (canvas) {
			// The popup is spawned under the canvas, then its scale and local position are reset
			// so it appears centred at full size, whatever the pooled instance held before.
			Transform popup = PoolBoss.Spawn("Level Target Popup", new Vector3(), Quaternion.identity, canvas.transform);
			popup.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
			popup.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);
			popup.GetComponent<LevelTargetPopup>().Show();
		}
	}
}
