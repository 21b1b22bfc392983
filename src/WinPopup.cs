/*
 * End-of-level win screen. Show may first play an interstitial ad. A coroutine then waits one
 * second, rates the board score as 0–3 stars against the level thresholds, shows the current and
 * best score, grants a coin bonus, saves the level result and adds a life. The Facebook area shows
 * a score comparison when logged in and a login button otherwise, and Update shows the comparison
 * once LoadManager reports Complete after the popup has opened. Next sets up the following level
 * and loads it through the loading scene.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using DarkTonic.PoolBoss;
using Facebook.Unity;
using Firebase;
using Rainbow;
using TMPro;
using dortatia;

public class WinPopup : MonoBehaviour
{
    public PopupManager Popup;
    public TextMeshProUGUI LevelTextMeshPro;
    public TextMeshProUGUI CoinBonusTextMeshPro;
    public GameObject Star1;
    public GameObject Star2;
    public GameObject Star3;
    public GameObject FacebookFriends;
    public GameObject FacebookLoginButton;
    public TextMeshProUGUI TempScore;
    public TextMeshProUGUI BestScore;

    private int mPlayingLevel;
    /// <summary>
    /// Set when the popup opens. Update clears it the first time LoadManager is Complete, so that
    /// path calls ShowProfile at most once per opening.
    /// </summary>
    private bool mLoadFinish;
    /// <summary>
    /// Star count of the last shown result; the share button reads it.
    /// </summary>
    private int star;

    public void Show()
    {
        // The ad check runs before the delayed popup setup.
        if (Utility.CanShowAd())
        {
            Rainbow.Singleton<AdManager>.Instance.GoogleShowInterstitial();
        }

        StartCoroutine(StartShow());
    }

    private IEnumerator StartShow()
    {
        yield return new WaitForSeconds(1);
        
        mLoadFinish = true;

        star = 0;
        Popup.Show();

        mPlayingLevel = Rainbow.Singleton<Rainbow.GameManager>.Instance.PlayingLevel;
        LevelTextMeshPro.SetText("Level " + mPlayingLevel);

        int score = 0;
        GameObject board = Utility.FindBoard();
        if (board)
        {
            score = board.GetComponent<Board>().score;
            // With no board, the score stays 0, which earns no stars unless a threshold is 0 or
            // below.
            board.GetComponent<Board>().gameOver();
        }

        // Thresholds are checked from the highest down: a score of 5000 against 6000 for three
        // stars and 4000 for two gives 2 stars.
        if (score >= LevelLoader.Instance.score3Star)
        {
            star = 3;
        }
        else if (score >= LevelLoader.Instance.score2Star)
        {
            star = 2;
        }
        else if (score >= LevelLoader.Instance.score1Star)
        {
            star = 1;
        }

        if (star >= 1) { Star1.SetActive(true); }
        else { Star1.SetActive(false); }

        if (star >= 2) { Star2.SetActive(true); }
        else { Star2.SetActive(false); }

        if (star >= 3) { Star3.SetActive(true); }
        else { Star3.SetActive(false); }


        // Best is the larger of the saved score and this one.
        int best = Rainbow.Singleton<Rainbow.GameManager>.Instance.GetLevelScore(mPlayingLevel) > score ? Rainbow.Singleton<Rainbow.GameManager>.Instance.GetLevelScore(mPlayingLevel) : score;

        TempScore.SetText(score.ToString());
        BestScore.SetText(best.ToString());

        int bonus = 0;
        // The 10-coin bonus is given only when PlayingLevel is above OpenLevel.
        if (Rainbow.Singleton<Rainbow.GameManager>.Instance.PlayingLevel > Rainbow.Singleton<Rainbow.GameManager>.Instance.OpenLevel)
        {
            bonus = 10;
        }
        CoinBonusTextMeshPro.SetText(bonus.ToString());
        
        if (bonus > 0)
        {
            Rainbow.Singleton<Rainbow.GameManager>.Instance.Coin += bonus;
            Rainbow.Singleton<Rainbow.GameManager>.Instance.SetCoin(Rainbow.Singleton<Rainbow.GameManager>.Instance.Coin);
        }
        // The star count and score are saved only for levels above zero.
        if (Rainbow.Singleton<Rainbow.GameManager>.Instance.PlayingLevel > 0)
        {
            Rainbow.Singleton<Rainbow.GameManager>.Instance.SetLevel(Rainbow.Singleton<Rainbow.GameManager>.Instance.PlayingLevel, star, score); 
        }

        Rainbow.Singleton<Rainbow.GameManager>.Instance.AddLife(1);

        if (FacebookWrapper.IsLoggedIn())
        {
            ShowProfile();
        }
        else
        {
            FacebookFriends.SetActive(false);
            FacebookLoginButton.SetActive(true);
        }
    }

    private void Update()
    {
        if (mLoadFinish && Rainbow.Singleton<LoadManager>.Instance.Status == LoadStatus.Complete)
        {
            mLoadFinish = false;
            ShowProfile();
        }
    }

    public void CloseButtonOnClick()
    {
        dortatia.Singleton<SoundManager>.Instance.playButtonClick();
        Popup.Hide();
    }

    public void FacebookLoginButtonOnClick()
    {
        dortatia.Singleton<SoundManager>.Instance.playButtonClick();
        FacebookWrapper.PromptForLogin(null);
    }

    /// <summary>
    /// Reuses the first child of FacebookFriends when one exists, so repeated calls do not spawn a
    /// second comparison.
    /// </summary>
    private void ShowProfile()
    {
        FacebookFriends.SetActive(true);
        FacebookLoginButton.SetActive(false);
       
        if (FacebookFriends.transform.childCount > 0)
        {
            FacebookFriends.transform.GetChild(0).GetComponent<FacebookScoreCompare>().Show();
        }
        else
        {
            Transform facebookScoreCompare = PoolBoss.Spawn("Facebook Score Compare", Vector3.zero, Quaternion.identity, FacebookFriends.transform);
            facebookScoreCompare.GetComponent<RectTransform>().localScale = Vector3.one;
            facebookScoreCompare.GetComponent<RectTransform>().localPosition = Vector3.zero;

            facebookScoreCompare.GetComponent<FacebookScoreCompare>().Show();
        }
    }

    public void NextButtonOnClick()
    {
        dortatia.Singleton<SoundManager>.Instance.playButtonClick();

        // The popup is taken off GameManager's popup list before the scene changes.
        Popup.RemoveFromGameManager();

        // The next level stops at 155, so level 155 leads to 155 again. Its type comes from
        // LevelTypes when the list is long enough and is None otherwise.
        int nextLevel = mPlayingLevel < 155 ? mPlayingLevel + 1: 155;
        LevelType nextLevelType = LevelType.None;

        if (nextLevel <= Rainbow.Singleton<Rainbow.GameManager>.Instance.LevelTypes.Count)
        {
            nextLevelType = Rainbow.Singleton<Rainbow.GameManager>.Instance.LevelTypes[nextLevel - 1];
        }

        Rainbow.Singleton<Rainbow.GameManager>.Instance.SetPlayingLevelInfo(
            nextLevel,
            Rainbow.Singleton<Rainbow.GameManager>.Instance.GetLevelStar(nextLevel),
            nextLevelType);

        Transition.LoadScene("Gameplay");
    }

    public void ShareButtonOnClick()
    {
        dortatia.Singleton<SoundManager>.Instance.playButtonClick();

        // Shares using the star count from the last Show.
        FacebookWrapper.ShareLink(star, 0);
    }
}
