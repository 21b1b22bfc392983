/*
 * Regenerates the player's lives, up to 5, over time. The state lives on the game manager as
 * LifeCount, LifeTimer (the countdown to the next life) and LifeExitDateTime, and is saved in
 * PlayerPrefs. Start sets up a first-run default and restores the saved values. While lives are
 * short and the timer is idle, Update calls CheckRecoveryTime to credit the time passed since the
 * exit timestamp. After that, CalculateTimer ticks every frame by the frame time. The label shows
 * the countdown, the time left on unlimited lives, or the full text. AddLife caps the count, hides
 * the ask-for-life button when lives are full, and saves all three values.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;
using DarkTonic.PoolBoss;

public class LifeManager : MonoBehaviour {
	public TextMeshProUGUI LifeCountTextMeshPro;
	public TextMeshProUGUI LifeTimeTextMeshPro;
	public Button AskForLifeButton;

	public RawImage LifeUnlimitedImage;

	/// <summary>
	/// Seconds needed to regain one life, read in Start; CalculateTimer uses it both as the
	/// countdown length and as a divisor.
	/// </summary>
	private float mOneLifeRecoveryTime;
	[SerializeField]
	private bool mRunTimer;
	/// <summary>
	/// A write-only switch: setting it true makes Update tick the countdown each frame, and Update
	/// turns it off again whenever lives are full.
	/// </summary>
	public bool RunTimer {
		set {
			this.mRunTimer = value;
		}
	}

	void Start () {
		// Runs on the first launch only: with no saved count, lives start at 5 and the count is
		// written so later launches skip this block.
		if (!PlayerPrefs.HasKey(Rainbow.ResourcePrefab.PrefsLifeCount)) {
			Rainbow.GameManager.Instance.LifeCount = 5;
			LifeCountTextMeshPro.SetText(Rainbow.GameManager.Instance.LifeCount.ToString());
			LifeTimeTextMeshPro.SetText(Rainbow.ResourcePrefab.StringFull);

			PlayerPrefs.SetInt(Rainbow.ResourcePrefab.PrefsLifeCount, Rainbow.GameManager.Instance.LifeCount);
			PlayerPrefs.Save();
		}
		// A zero timer means either nothing has been restored yet or lives were full, so the saved
		// exit time, timer and count are loaded; a missing exit time falls back to the default
		// DateTime string, which CheckRecoveryTime treats as unset.
		if (Rainbow.GameManager.Instance.LifeTimer == 0f) {
			Rainbow.GameManager.Instance.LifeExitDateTime = PlayerPrefs.GetString(Rainbow.ResourcePrefab.PrefsExitDateTime, new DateTime().ToString());
			Rainbow.GameManager.Instance.LifeTimer = PlayerPrefs.GetFloat(Rainbow.ResourcePrefab.PrefsLifeTimer, 0f);
			Rainbow.GameManager.Instance.LifeCount = PlayerPrefs.GetInt(Rainbow.ResourcePrefab.PrefsLifeCount, 5);
		}
	
		mOneLifeRecoveryTime = Rainbow.Utility.LifeRecoveryTime();
		if (5 - Rainbow.GameManager.Instance.LifeCount <= 0) {
			DisableAskForLifeButton();
		}
	}

	private void Update() {
		// Ticking starts only after CheckRecoveryTime has credited the elapsed time; it returns
		// false when that time refilled every life, so the timer stays off.
		if (!mRunTimer && Rainbow.GameManager.Instance.LifeCount < 5 && CheckRecoveryTime()) {
			mRunTimer = true;
		}

		if (mRunTimer) {
			CalculateTimer(Time.deltaTime);
		}

		if (Rainbow.GameManager.Instance.LifeCount < 5) {
			// Hours are worked out only to subtract them, and the label shows minutes and seconds:
			// a LifeTimer of 754.6 gives hour 0, minute 12, sec 34, so the label reads "12:34".
			int hour = Mathf.FloorToInt(Rainbow.GameManager.Instance.LifeTimer / 3600);
			int minute = Mathf.FloorToInt((Rainbow.GameManager.Instance.LifeTimer - hour * 3600) / 60);
			int sec = Mathf.FloorToInt(Rainbow.GameManager.Instance.LifeTimer - (hour * 3600) - (minute * 60));
			LifeTimeTextMeshPro.SetText(String.Format("{0:00}:{1:00}", minute, sec));

			LifeCountTextMeshPro.gameObject.SetActive(true);
			LifeUnlimitedImage.gameObject.SetActive(false);
		} else {
			if (Rainbow.Utility.IsLifeUnlimited()) {
				LifeCountTextMeshPro.gameObject.SetActive(false);
				LifeUnlimitedImage.gameObject.SetActive(true);
				LifeTimeTextMeshPro.SetText(String.Empty);

				// Unlimited lives show h:mm:ss: 3725 s left gives 1 hour, 2 minutes and 5 seconds,
				// so the label reads "1:02:05".
				int hour = Mathf.FloorToInt(Rainbow.GameManager.Instance.LifeUnlimitedTimeLeft / 3600);
				int minute = Mathf.FloorToInt((Rainbow.GameManager.Instance.LifeUnlimitedTimeLeft - hour * 3600) / 60);
				int sec = Mathf.FloorToInt(Rainbow.GameManager.Instance.LifeUnlimitedTimeLeft - (hour * 3600) - (minute * 60));
				LifeTimeTextMeshPro.SetText(String.Format("{0:0}:{1:00}:{2:00}", hour, minute, sec));
			}
			else {
				LifeCountTextMeshPro.gameObject.SetActive(true);
				LifeUnlimitedImage.gameObject.SetActive(false);
				LifeCountTextMeshPro.SetText(Rainbow.GameManager.Instance.LifeCount.ToString());
				LifeTimeTextMeshPro.SetText(Rainbow.ResourcePrefab.StringFull);
			}

			// Once lives are full the countdown stops and resets to zero, so the next lost life
			// starts a fresh countdown.
			mRunTimer = false;
			Rainbow.GameManager.Instance.LifeTimer = 0f;
		}
	}

	private bool CheckRecoveryTime() {
		// An unset exit time (the default DateTime string, empty or null) is replaced by now, so
		// the elapsed time is counted from this call.
		if (Rainbow.GameManager.Instance.LifeExitDateTime == new DateTime().ToString() || Rainbow.GameManager.Instance.LifeExitDateTime == string.Empty || Rainbow.GameManager.Instance.LifeExitDateTime == null) {
			Rainbow.GameManager.Instance.LifeExitDateTime = Rainbow.Utility.Now().ToString();
		}
		DateTime exitDateTime = DateTime.Parse(Rainbow.GameManager.Instance.LifeExitDateTime);

		// Enough offline time for every missing life refills to 5: with 600 s per life and 2
		// lives, the 3 missing lives need more than 1800 s.
		if (Rainbow.Utility.Now().Subtract(exitDateTime).TotalSeconds > mOneLifeRecoveryTime * (5 - Rainbow.GameManager.Instance.LifeCount)) {
			Rainbow.GameManager.Instance.LifeCount = 5;
			LifeCountTextMeshPro.SetText(Rainbow.GameManager.Instance.LifeCount.ToString());
			Rainbow.GameManager.Instance.LifeTimer = 0f;
			DisableAskForLifeButton();
			return false;
		}
		// Otherwise the whole elapsed time goes to CalculateTimer at once; this may add lives and
		// leaves the remainder on the countdown.
		CalculateTimer((float)Rainbow.Utility.Now().Subtract(exitDateTime).TotalSeconds);
		return true;
	}

	private void CalculateTimer(float duration) {
		// A sub-second tick, meaning a frame's time, with no countdown running starts a full one.
		if (Rainbow.GameManager.Instance.LifeTimer <= 0f && duration < 1f) {
			Rainbow.GameManager.Instance.LifeTimer = mOneLifeRecoveryTime;
		}

		// True when the countdown reaches zero within this duration.
		if (Rainbow.GameManager.Instance.LifeTimer <= duration) {
			// A frame tick that reaches zero gives one life and restarts the countdown at full
			// length.
			if (duration < 1f) {
				AddLife(1);	
				Rainbow.GameManager.Instance.LifeTimer = mOneLifeRecoveryTime;
			} else if (duration >= mOneLifeRecoveryTime) {
				// Whole-second integer math from the end of the running timer: timer 100 and 1500 s
				// away with 600 s per life adds 3 lives and leaves 600 - 200 = 400.
				int past = (int) (duration - Rainbow.GameManager.Instance.LifeTimer);
				AddLife(1 + past / (int) mOneLifeRecoveryTime);
				Rainbow.GameManager.Instance.LifeTimer = mOneLifeRecoveryTime - past % (int) mOneLifeRecoveryTime;
			} else {
				// Less than one full period has passed, so one life is added and the overrun comes
				// off the next countdown: timer 100, duration 250 and 600 per life leave 600 - 150
				// = 450.
				AddLife(1);
				Rainbow.GameManager.Instance.LifeTimer = mOneLifeRecoveryTime - (duration - Rainbow.GameManager.Instance.LifeTimer);
			}
		}
		else {
			// Not yet due: the countdown shrinks and the in-memory exit time is moved to now, so
			// CheckRecoveryTime measures only from the latest tick.
			Rainbow.GameManager.Instance.LifeTimer -= duration;
			Rainbow.GameManager.Instance.LifeExitDateTime = Rainbow.Utility.Now().ToString();
			
			LifeCountTextMeshPro.SetText(Rainbow.GameManager.Instance.LifeCount.ToString());
		}
	}

	public void AddLife(int count) {
		Rainbow.GameManager.Instance.LifeCount += count;
		if (Rainbow.GameManager.Instance.LifeCount > 5) {
			Rainbow.GameManager.Instance.LifeCount = 5;
		}

		if (5 - Rainbow.GameManager.Instance.LifeCount <= 0) {
			DisableAskForLifeButton();
		}

		// The exit time, countdown and count are saved together; Start reads these same keys to
		// restore regeneration on the next launch.
		PlayerPrefs.SetString(Rainbow.ResourcePrefab.PrefsExitDateTime, Rainbow.Utility.Now().ToString());
		PlayerPrefs.SetFloat(Rainbow.ResourcePrefab.PrefsLifeTimer, Rainbow.GameManager.Instance.LifeTimer);
		PlayerPrefs.SetInt(Rainbow.ResourcePrefab.PrefsLifeCount, Rainbow.GameManager.Instance.LifeCount);
		PlayerPrefs.Save();

		LifeCountTextMeshPro.SetText(Rainbow.GameManager.Instance.LifeCount.ToString());
	}

	private void DisableAskForLifeButton() {
		AskForLifeButton.gameObject.SetActive(false);
	}

	public void AskForLifeButtonOnClick() {
		dortatia.Singleton<dortatia.SoundManager>.Instance.playButtonClick();

		GameObject canvas = Rainbow.Utility.FindCanvas();
		if (canvas) {
			// Nothing is spawned when no canvas is found; otherwise the popup is centred at unit
			// scale.
			Transform popup = PoolBoss.Spawn("Ask For Life Popup", new Vector3(), Quaternion.identity, canvas.transform);
			popup.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
			popup.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);
			popup.GetComponent<AskForLifePopup>().Show();
		}
	}
	

}
