/*
 * Fills a level-start popup from the level, star count and level type stored in GameManager. Show
 * sets the level label and the three star objects, shows exactly one target object for a known
 * type, and swaps between a Facebook login button and a friends score panel. Update polls for a
 * finished load so the friends panel can appear after Show. The close button clears the
 * playing-level info. The play button either loads the Gameplay scene or, with no lives, opens the
 * ask-for-life popup.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Rainbow;
using DarkTonic.PoolBoss;
using dortatia;

public class LevelTargetPopup : MonoBehaviour
{
	public PopupManager 	Popup;
	public TextMeshProUGUI	LevelTextMeshPro;
	public GameObject 		Star1;
	public GameObject 		Star2;
	public GameObject 		Star3;
	public GameObject 		FacebookFriends;
	public GameObject 		FacebookLoginButton;
	public GameObject		OrderTarget;
	public GameObject		ChocolateTarget;
	public GameObject		HiddenTarget;
	public GameObject		BossTarget;

	private int 			mPlayingLevel;
	private bool			mLoadFinish;

	public void Show ()
	{
		// Arms the check in Update, which shows the profile once the loader reports Complete, even
		// if Show already showed it below.
		mLoadFinish = true;

		Popup.Show();
		
		mPlayingLevel = Rainbow.Singleton<Rainbow.GameManager>.Instance.PlayingLevel;
		LevelTextMeshPro.SetText("Level " + mPlayingLevel);

		int star = Rainbow.Singleton<Rainbow.GameManager>.Instance.PlayingStar;

		// Stars light up cumulatively: a star value of 2 turns on Star1 and Star2 and leaves Star3
		// off, while 0 or less turns all three off.
		if (star >= 1)
			Star1.SetActive(true);
		else
			Star1.SetActive(false);
		
		if (star >= 2)
			Star2.SetActive(true);
		else
			Star2.SetActive(false);
		
		if (star >= 3)
			Star3.SetActive(true);
		else
			Star3.SetActive(false);
		
		if (FacebookWrapper.IsLoggedIn())
			ShowProfile();
		else
		{
			FacebookFriends.SetActive(false);
			FacebookLoginButton.SetActive(true);
		}

		// Each known type turns on one target object and turns off the other three; None or any
		// other value hides all four.
		if (Rainbow.Singleton<Rainbow.GameManager>.Instance.PlayingLevelType == LevelType.Order)
		{
			OrderTarget		.SetActive(true);
			ChocolateTarget	.SetActive(false);
			HiddenTarget	.SetActive(false);
			BossTarget		.SetActive(false);
		}
		else if (Rainbow.Singleton<Rainbow.GameManager>.Instance.PlayingLevelType == LevelType.Chocolate)
		{
			OrderTarget		.SetActive(false);
			ChocolateTarget	.SetActive(true);
			HiddenTarget	.SetActive(false);
			BossTarget		.SetActive(false);
		}
		else if (Rainbow.Singleton<Rainbow.GameManager>.Instance.PlayingLevelType == LevelType.IceCream)
		{
			OrderTarget		.SetActive(false);
			ChocolateTarget	.SetActive(false);
			HiddenTarget	.SetActive(true);
			BossTarget		.SetActive(false);
		}
		else if (Rainbow.Singleton<Rainbow.GameManager>.Instance.PlayingLevelType == LevelType.Fighting)
		{
			OrderTarget		.SetActive(false);
			ChocolateTarget	.SetActive(false);
			HiddenTarget	.SetActive(false);
			BossTarget		.SetActive(true);
		}
		else
		{
			OrderTarget		.SetActive(false);
			ChocolateTarget	.SetActive(false);
			HiddenTarget	.SetActive(false);
			BossTarget		.SetActive(false);
		}
	}

	void Update()
	{
		// Polled every frame, but the flag is cleared after the first run, so the profile is shown
		// once per Show call, and only with a login.
		if (mLoadFinish && FacebookWrapper.IsLoggedIn() && Rainbow.Singleton<LoadManager>.Instance.Status == LoadStatus.Complete)
		{
			mLoadFinish = false;
			ShowProfile();
		}
	}

	public void CloseButtonOnClick ()
	{
		dortatia.Singleton<SoundManager>.Instance.playButtonClick();

		// Resets the shared playing level to 0, star to 0 and type to None before the popup hides.
		Rainbow.Singleton<Rainbow.GameManager>.Instance.ClearPlayingLevelInfo();

		Popup.Hide();
	}
	
	public void FacebookLoginButtonOnClick ()
	{
		dortatia.Singleton<SoundManager>.Instance.playButtonClick();

		// No callback is passed; if the login succeeds while the popup is open, the flag set in
		// Show is still armed, so Update shows the profile.
		FacebookWrapper.PromptForLogin(null);
	}

	private void ShowProfile ()
	{
		FacebookFriends.SetActive(true);
		FacebookLoginButton.SetActive(false);

		// A score-compare object is spawned only when the panel has no child yet; later calls
		// reuse child 0 and just call Show on it again.
		if (FacebookFriends.transform.childCount > 0)
			FacebookFriends.transform.GetChild(0).GetComponent<FacebookScoreCompare>().Show();
		else
		{
			Transform profileTransform = PoolBoss.Spawn("Facebook Score Compare", Vector3.zero, Quaternion.identity, FacebookFriends.transform);
			profileTransform.GetComponent<RectTransform>().localScale = Vector3.one;
			profileTransform.GetComponent<RectTransform>().localPosition = Vector3.zero;
			profileTransform.GetComponent<FacebookScoreCompare>().Show();
		}
	}
	
	public void PlayButtonOnClick ()
	{
		dortatia.Singleton<SoundManager>.Instance.playButtonClick();

		// With at least one life, Popup.RemoveFromGameManager runs before the Gameplay scene is
		// loaded; with zero lives, the ask-for-life popup opens on the canvas instead and the
		// scene stays.
		if (Rainbow.Singleton<Rainbow.GameManager>.Instance.LifeCount > 0)
		{
            Popup.RemoveFromGameManager();
            Transition.LoadScene("Gameplay");
		}
		else
		{
			GameObject canvas = Utility.FindCanvas();
			if (canvas)
			{
				Transform popupTransform = PoolBoss.Spawn("Ask For Life Popup", Vector3.zero, Quaternion.identity, canvas.transform);
				popupTransform.GetComponent<RectTransform>().localScale = Vector3.one;
				popupTransform.GetComponent<RectTransform>().localPosition = Vector3.zero;
				popupTransform.GetComponent<AskForLifePopup>().Show();
			}
		}
	}
}
