/*
 * Shows the lose screen after a failed level. Show may play an interstitial ad, then StartShow
 * waits one second, ends the board's game and fills in the level number, the life icons, the
 * unlimited-life notice, and either the Facebook score comparison or a login button. Update
 * watches LoadManager and switches the popup to the score comparison on the first frame its status
 * is Complete after each arming. Replay reloads the gameplay scene while lives remain, and
 * otherwise opens the ask-for-life popup.
 */
using Facebook.Unity;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using dortatia;

public class LosePopup : MonoBehaviour
{
    public Rainbow.PopupManager Popup;
    public TextMeshProUGUI LevelTextMeshPro;
    public List<GameObject> Lives;
    public GameObject FacebookFriends;
    public GameObject FacebookLoginButton;
    public GameObject LostALifeText;
    public GameObject LifeUnlimitedText;

    private int mPlayingLevel;
    /// <summary>
    /// One-shot latch shared by StartShow and Update. StartShow sets it, and Update clears it on
    /// the first frame LoadManager reports Complete, so ShowProfile runs there only once per
    /// arming.
    /// </summary>
    private bool mLoadFinish = true;
    
    public void Show()
    {
        if (Rainbow.Utility.CanShowAd())
        {
            Rainbow.Singleton<Rainbow.AdManager>.Instance.GoogleShowInterstitial();
        }
        StartCoroutine(StartShow());
    }

    IEnumerator StartShow()
    {
        // The one-second wait comes after any interstitial request in Show, so the board's
        // gameOver and the popup both happen later.
        yield return new WaitForSeconds(1.0f);

        GameObject board = Rainbow.Utility.FindBoard();
        board.GetComponent<Board>().gameOver();
        mLoadFinish = true;
        Popup.Show();
        mPlayingLevel = Rainbow.Singleton<Rainbow.GameManager>.Instance.PlayingLevel;
        LevelTextMeshPro.SetText("Level " + mPlayingLevel);
        // Icon i is shown only when LifeCount is greater than i. With LifeCount 3 and five icons,
        // icons 0 to 2 are on and 3 and 4 are off.
        for (int i = 0; i < Lives.Count; i++)
        {
            if (Rainbow.Singleton<Rainbow.GameManager>.Instance.LifeCount > i)
            {
                Lives[i].SetActive(true);
            }
            else
            {
                Lives[i].SetActive(false);
            }
        }

        if (Rainbow.FacebookWrapper.IsLoggedIn())
        {
            ShowProfile();
        }
        else
        {
            FacebookFriends.SetActive(false);
            FacebookLoginButton.SetActive(true);
        }

        // Check if life is unlimited.
        if (Rainbow.Utility.IsLifeUnlimited())
        {
            LostALifeText.SetActive(false);
            LifeUnlimitedText.SetActive(true);
        }
        else
        {
            LostALifeText.SetActive(true);
            LifeUnlimitedText.SetActive(false);
        }
    }

    private void Update()
    {
        // This polls every frame and starts armed, so it can fire even before StartShow has run or
        // while the popup is hidden.
        if (mLoadFinish && Rainbow.Singleton<Rainbow.LoadManager>.Instance.Status == Rainbow.LoadStatus.Complete)
        {
            mLoadFinish = false;
            ShowProfile();
        }
    }

    void ShowProfile()
    {
        FacebookFriends.SetActive(true);
        FacebookLoginButton.SetActive(false);

        // An existing comparison child is reused, so one is spawned from the pool only when the
        // container is empty.
        if (FacebookFriends.transform.childCount > 0)
        {
            // Get the transform object in the FacebookFriends  
            FacebookScoreCompare compare = FacebookFriends.transform.GetChild(0).GetComponent<FacebookScoreCompare>();
            compare.Show();
        }
        else
        {
            Transform compareObject = DarkTonic.PoolBoss.PoolBoss.Spawn("Facebook Score Compare", Vector3.zero, Quaternion.identity, FacebookFriends.transform);
            // The spawned object is parented under the UI, so its scale and position are reset to
            // fit the friends container.
            compareObject.GetComponent<RectTransform>().localScale = Vector3.one;
            compareObject.GetComponent<RectTransform>().localPosition = Vector3.zero;
            FacebookScoreCompare compare = compareObject.GetComponent<FacebookScoreCompare>();
            compare.Show();
        }
    }

    public void ReplayButtonOnClick()
    {
        Singleton<SoundManager>.Instance.playButtonClick();
        // With no lives left the scene is not reloaded. The ask-for-life popup is spawned over the
        // game UI instead, and nothing happens if the game UI is not found.
        if (Rainbow.Singleton<Rainbow.GameManager>.Instance.LifeCount > 0)
        {
            Popup.RemoveFromGameManager();
            Transition.LoadScene("Gameplay");
        }
        else
        {
            GameObject gameUi = Rainbow.Utility.FindGameUI();
            if (gameUi)
            {
                Transform askForLifePopup = DarkTonic.PoolBoss.PoolBoss.Spawn("Ask For Life Popup", Vector3.zero, Quaternion.identity, gameUi.transform);
                askForLifePopup.GetComponent<RectTransform>().localScale = Vector3.one;
                askForLifePopup.GetComponent<RectTransform>().localPosition = Vector3.zero;
                askForLifePopup.GetComponent<AskForLifePopup>().Show();
            }
        }
    }

    public void FacebookLoginButtonOnClick()
    {
        Singleton<SoundManager>.Instance.playButtonClick();
        Rainbow.FacebookWrapper.PromptForLogin(null);
    }

    public void CloseButtonOnClick()
    {
        Singleton<SoundManager>.Instance.playButtonClick();
        Popup.Hide();   
    }
}
