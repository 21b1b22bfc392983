/*
 * Runs the level map. Awake loads the level type; Start plays map music, scrolls the content so
 * the open level is in view, and may spawn the automatic rate popup. BuyLife and AskForLife start
 * coroutines that first wait for the ask-for-life popup to close. Asking while logged out prompts
 * a Facebook login and sets a flag that Update consumes once LoadManager reaches CompleteUiHandle,
 * sending the request then. HandleLevelUi refreshes each active level entry and the header coin
 * amount.
 */
using Rainbow;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using Facebook.Unity;

public class MapSceneManager : MonoBehaviour
{
    public GameObject Levels;
    public GameObject Content;

    /// <summary>
    /// Set only when ask-for-life is pressed while logged out, so the request can still be sent
    /// after the login flow finishes.
    /// </summary>
    private bool mAskForLifeButtonClick = false;

    private void Awake()
    {
        Singleton<GameManager>.Instance.LoadLevelType();
    }

    // Use this for initialization
    void Start()
    {
        // Sound
        dortatia.Singleton<dortatia.SoundManager>.Instance.playMapMusic();

        Singleton<GameManager>.Instance.ActiveSceneName = SceneManager.GetActiveScene().name;

        ScrollToTarget();
        ShowRateAutoPopup();        
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }

        if (mAskForLifeButtonClick && Singleton<LoadManager>.Instance.Status == LoadStatus.CompleteUiHandle)
        {
            mAskForLifeButtonClick = false;
            FacebookWrapper.AppRequest(RequestType.ASKFOR, null);
        }
    }


    public void BuyLife()
    {
        StartCoroutine(StartBuyLife());
    }

    IEnumerator StartBuyLife()
    {
        // Polls every 0.1 s while GameManager still holds an ask-for-life popup object, so the
        // purchase applies only after that popup is gone.
        while (Singleton<GameManager>.Instance.GetPopupObject(PopupObjectType.AskForLifePopup) != null)
        {
            yield return new WaitForSeconds(0.1f);
        }

        // Use Coin
        Singleton<GameManager>.Instance.Coin -= 25;
        Singleton<GameManager>.Instance.SetCoin(Singleton<GameManager>.Instance.Coin);

        // Update Life
        GameObject headerBarGroup = Utility.FindHeaderBarGroup();
        headerBarGroup.GetComponent<LifeManager>().AddLife(5);

        // Update Coin
        headerBarGroup = Utility.FindHeaderBarGroup();
        if (headerBarGroup)
        {
            headerBarGroup.GetComponent<HeaderBarGroup>().CoinAmountTextMeshPro.SetText(Singleton<GameManager>.Instance.Coin.ToString());
        }
    }

    public void AskForLife()
    {
        StartCoroutine(StartAskForLife());
    }

    IEnumerator StartAskForLife()
    {
        while (Singleton<GameManager>.Instance.GetPopupObject(PopupObjectType.AskForLifePopup) != null)
        {
            yield return new WaitForSeconds(0.1f);
        }

        if (FacebookWrapper.IsLoggedIn())
        {
            FacebookWrapper.AppRequest(RequestType.ASKFOR, null);            
        }
        else
        {
            // Trigger LoadManager handle this
            mAskForLifeButtonClick = true;
            FacebookWrapper.PromptForLogin(null);
        }
    }
    
    public void HandleLevelUi()
    {
        // Get the transform object in the Levels  
        foreach (Transform child in Levels.transform)
        {
            if (child.gameObject.activeSelf)
            {
                child.gameObject.GetComponent<LevelUiManager>().HandleUi();
            }
        }

        // Update Coin
        GameObject headerBarGroup = Utility.FindHeaderBarGroup();
        if (headerBarGroup)
        {
            headerBarGroup.GetComponent<HeaderBarGroup>().UpdateCoinAmount();
        }
    }

    void ScrollToTarget()
    {
        // Screen height expressed in units of a 1080-wide layout: a 1080x1920 portrait screen
        // gives 1920.
        float screenHeight = ((float)Screen.height / Screen.width) * 1080;
        Vector3 itemPosition = Levels.transform.GetChild(Singleton<GameManager>.Instance.OpenLevel + 1).GetComponent<RectTransform>().localPosition;
        // Content stays at 0 while the item's y is below half the screen height. Otherwise it
        // shifts by that difference minus 100. Example: screenHeight 1920 and item y 2000 give 960
        // - 2000 = -1040, so contentY is -1140.
        float contentY = screenHeight / 2 - itemPosition.y > 0 ? 0 : screenHeight / 2 - itemPosition.y - 100;
        Content.GetComponent<RectTransform>().localPosition = new Vector3(0, contentY, 0);
    }

    void ShowRateAutoPopup()
    {
        // Only past level 10, and only when neither the rate pref nor the auto-disable pref is set
        // and GameManager still allows it. The GameManager flag is cleared at once, so the popup
        // is not spawned again while that flag stays false.
        if (Singleton<GameManager>.Instance.OpenLevel > 10)
        {
            int rateLocal = PlayerPrefs.GetInt(ResourcePrefab.PrefsRateLocal, 0);
            int rateAutoDisable = PlayerPrefs.GetInt(ResourcePrefab.PrefsRateAutoDisable, 0);
            if (rateAutoDisable == 0 && rateLocal == 0 && Singleton<GameManager>.Instance.RateAutoPopup)
            {
                Singleton<GameManager>.Instance.RateAutoPopup = false;
                GameObject canvas = Utility.FindCanvas();
                if (canvas)
                {
                    Transform popupObject = DarkTonic.PoolBoss.PoolBoss.Spawn("Rate Auto Popup", Vector3.zero, Quaternion.identity, canvas.transform);
                    popupObject.GetComponent<RectTransform>().localScale = Vector3.one;
                    popupObject.GetComponent<RectTransform>().localPosition = Vector3.zero;
                    popupObject.GetComponent<RatePopup>().Show();
                }
            }
        }
    }
}
