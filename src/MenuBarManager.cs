/*
 * Drives the menu bar popup, which has four panels chosen by index: message (0), map view (1),
 * achievement (2) and settings (3). Each button opens the bar if it is hidden and activates one
 * panel. The message panel shows login prompts, a no-request view, or a scroll list of Facebook
 * app requests built from GameManager.MyRequests. The settings panel shows the login state plus
 * sound and music toggles saved in PlayerPrefs. Listening to the app-request event from Start to
 * OnDestroy, and Update reacting once to a completed load, keep the panels in step with Facebook
 * login. Accepting or answering a request removes it from MyRequests and slides the rows below it
 * up.
 */
using Facebook.Unity;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using dortatia;

public class MenuBarManager : MonoBehaviour
{
    /// <summary>
    /// Indexed by the button handlers as 0 message, 1 map view, 2 achievement, 3 settings;
    /// SetActivePanel and FacebookLoginCompleteUiHandle depend on this order.
    /// </summary>
    public List<GameObject> Panels;

    [Header("Message Panel")]
    public GameObject FacebookRequestContent;
    /// <summary>
    /// Indices used by SetMessagePanelObject: 0 and 1 when logged out, 0 and 2 when logged in with
    /// no requests, 3 for the request list.
    /// </summary>
    public List<GameObject> MessagePanelObjects;
    enum MessagePanelStatus
    {
        None,
        FacebookIsNotLoggedIn,
        FacebookIsLoggedIn,
        FacebookRequest
    }
    
    [Header("Setting Panel")]
    public List<GameObject> SettingPanelObjects;
    enum SettingPanelStatus
    {
        None,
        FacebookIsNotLoggedIn,
        FacebookIsLoggedIn
    }

    /// <summary>
    /// Tracks whether the popup is open, so repeated button presses never call PopupManager Show or
    /// Hide twice in a row.
    /// </summary>
    private bool mIsShowing = false;
    /// <summary>
    /// Latch for Update. It is cleared after the first Complete load while logged in, and set again
    /// on logout so the next login refreshes the panels.
    /// </summary>
    private bool mLoadFinish = true;
    /// <summary>
    /// Height of one request row in content units. It is used both to stack rows and to size the
    /// scroll content.
    /// </summary>
    private float requestUiheight = 200;

    private void Start()
    {
        // Paired with StopListening in OnDestroy, so the handler is not called on a destroyed menu
        // bar.
        Rainbow.Singleton<Rainbow.EventManager>.Instance.StartListening("EventLoadFacebookAppRequestCompleteUiUpdate", LoadFacebookAppRequestCompleteUiUpdate);
    }

    private void OnDestroy()
    {
        Rainbow.Singleton<Rainbow.EventManager>.Instance.StopListening("EventLoadFacebookAppRequestCompleteUiUpdate", LoadFacebookAppRequestCompleteUiUpdate);
    }

    private void Update()
    {
        // The login check comes first, so the latch stays armed until a logged-in session finishes
        // loading.
        if (Rainbow.FacebookWrapper.IsLoggedIn() && mLoadFinish && Rainbow.Singleton<Rainbow.LoadManager>.Instance.Status == Rainbow.LoadStatus.Complete)
        {
            mLoadFinish = false;
            FacebookLoginCompleteUiHandle();
        }
    }

    public void MessageButtonOnClick()
    {
        Singleton<SoundManager>.Instance.playButtonClick();
        ShowMenuBar();
        SetActivePanel(0);
    }

    public void ViewmapButtonOnClick()
    {
        Singleton<SoundManager>.Instance.playButtonClick();
        ShowMenuBar();
        SetActivePanel(1);
    }

    public void AchievementButtonOnClick()
    {
        Singleton<SoundManager>.Instance.playButtonClick();
        ShowMenuBar();
        SetActivePanel(2);
    }

    public void SettingButtonOnClick()
    {
        Singleton<SoundManager>.Instance.playButtonClick();
        ShowMenuBar();
        SetActivePanel(3);
    }

    public void CloseButtonOnClick()
    {
        Singleton<SoundManager>.Instance.playButtonClick();
        HideMenuBar();
    }

    public void privacyButtonOnClick()
    {
        Singleton<SoundManager>.Instance.playButtonClick();
        Application.OpenURL("http://calvorix.com/privacy-policy.html");
    }

    // Show MenuBar
    void ShowMenuBar()
    {
        if (!mIsShowing)
        {
            GetComponent<Rainbow.PopupManager>().Show();
            mIsShowing = true;
        }
    }

    // Hide MenuBar
    void HideMenuBar()
    {
        if (mIsShowing)
        {
            GetComponent<Rainbow.PopupManager>().Hide();
            mIsShowing = false;
        }
    }

    void SetActivePanel(int order)
    {
        foreach (GameObject panel in Panels)
        {
            panel.SetActive(false);
        }

        // Passing -1 hides every panel and skips all panel setup.
        if (order == -1)
        {
            return;
        }

        // Set Button and panel to highlight
        Panels[order].SetActive(true);

        // Init Panels
        if (order == 0)
        {            
            if (!Rainbow.FacebookWrapper.IsLoggedIn())
            {
                SetMessagePanelObject(MessagePanelStatus.FacebookIsNotLoggedIn);
            }
            else
            {
                // While logged in, the message panel starts with every object hidden until
                // LoadFacebookAppRequestCompleteUiUpdate or FacebookLoginCompleteUiHandle picks a
                // view.
                Rainbow.FacebookWrapper.GetAppRequest(false);
                SetMessagePanelObject(MessagePanelStatus.None);
            }
        }
        else if (order == 3)
        {
            
            if (Rainbow.FacebookWrapper.IsLoggedIn())
            {
                SetSettingPanelObject(SettingPanelStatus.FacebookIsLoggedIn);
            }
            else
            {
                SetSettingPanelObject(SettingPanelStatus.FacebookIsNotLoggedIn);
            }
        }

    }

    /// <summary>
    /// Hides every message object first, so each status shows only its own set; None leaves them
    /// all hidden.
    /// </summary>
    void SetMessagePanelObject(MessagePanelStatus status)
    {
        // Set all object not visible
        foreach (GameObject panelObject in MessagePanelObjects)
        {
            panelObject.SetActive(false);
        }

        // Set particular object turn on;
        if (status == MessagePanelStatus.None)
        {
        }
        else if (status == MessagePanelStatus.FacebookIsNotLoggedIn)
        {
            MessagePanelObjects[0].SetActive(true);
            MessagePanelObjects[1].SetActive(true);
        }
        else if (status == MessagePanelStatus.FacebookIsLoggedIn)
        {
            MessagePanelObjects[0].SetActive(true);
            MessagePanelObjects[2].SetActive(true);
        }
        else if (status == MessagePanelStatus.FacebookRequest)
        {
            MessagePanelObjects[3].SetActive(true);
            FacebookRequestScrollViewUiHandle();
        }
    }

    void LoadFacebookAppRequestCompleteUiUpdate()
    {
        // Same choice as FacebookLoginCompleteUiHandle: an empty MyRequests shows the no-request
        // view, and anything else rebuilds the list.
        if (Rainbow.Singleton<Rainbow.GameManager>.Instance.MyRequests.Count == 0)
        {
            SetMessagePanelObject(MessagePanelStatus.FacebookIsLoggedIn);
        }
        else
        {
            SetMessagePanelObject(MessagePanelStatus.FacebookRequest);
        }
    }

    public void FacebookLoginButtonOnClick()
    {
        Singleton<SoundManager>.Instance.playButtonClick();
        Rainbow.FacebookWrapper.PromptForLogin(null);
    }

    public void FacebookInviteButtonOnClick()
    {
        Singleton<SoundManager>.Instance.playButtonClick();
        Rainbow.FacebookWrapper.AppInvite();
    }

    void FacebookLoginCompleteUiHandle()
    {
        // Only an open message or settings panel is refreshed. Otherwise nothing changes until
        // that panel is opened and sets itself up.
        if (Panels[0].activeSelf)
        {
            if (Rainbow.Singleton<Rainbow.GameManager>.Instance.MyRequests.Count == 0)
            {
                SetMessagePanelObject(MessagePanelStatus.FacebookIsLoggedIn);
            }
            else
            {
                SetMessagePanelObject(MessagePanelStatus.FacebookRequest);
            }
        }
        else if (Panels[3].activeSelf)
        {
            SetSettingPanelObject(SettingPanelStatus.FacebookIsLoggedIn);
        }
    }

    void FacebookRequestScrollViewUiHandle()
    {
        // Counts only rows actually created, so each new row sits exactly one row height below the
        // previous one.
        int addedRows = 0;

        // Clear all requests
        foreach (Transform child in FacebookRequestContent.transform)
        {
            // Destroy takes effect at the end of the frame, so the old rows are still children
            // while the new list is built.
            Destroy(child.gameObject);
        }

        foreach (Rainbow.Request request in Rainbow.Singleton<Rainbow.GameManager>.Instance.MyRequests)
        {
            GameObject requestUi = null;
            if (request.Type == Rainbow.RequestType.SENDLIFE)
            {
                requestUi = Instantiate(Resources.Load("Send Request Ui")) as GameObject;
            }
            else if (request.Type == Rainbow.RequestType.ASKFOR)
            {
                requestUi = Instantiate(Resources.Load("Ask Request UI")) as GameObject;
            }

            if (requestUi != null)
            {
                requestUi.GetComponent<RequestUiManager>().SetInfo(request);
                requestUi.transform.SetParent(FacebookRequestContent.transform, false);
                // Row n is moved down n * 200 from its prefab position; for example, the third row
                // (addedRows 2) drops 400.
                requestUi.transform.localPosition = requestUi.transform.localPosition - new Vector3(0, addedRows * requestUiheight, 0);
                addedRows++;
            }
        }

        // Content height follows the request count: five requests give 1000.
        float sizeY = Rainbow.Singleton<Rainbow.GameManager>.Instance.MyRequests.Count * requestUiheight;
        RectTransform scrollViewContentRectTransform = FacebookRequestContent.GetComponent<RectTransform>();
        scrollViewContentRectTransform.sizeDelta = new Vector3(scrollViewContentRectTransform.sizeDelta.x, sizeY);
    }

    // Notice Request doesn't send each user themself
    public void GetLife(string requestId, GameObject requestUi)
    {
        // An empty id returns here, before any life is added or any request deleted.
        if (requestId == string.Empty)
        {
            return;
        }

        // Update life
        GameObject headerBarGroup = Rainbow.Utility.FindHeaderBarGroup();
        if (headerBarGroup)
        {
            headerBarGroup.GetComponent<LifeManager>().AddLife(1);
        }

        Rainbow.FacebookWrapper.DeleteAppRequest(requestId);

        // Remove the request from MyRequest
        Rainbow.Request targetRequest = Rainbow.Singleton<Rainbow.GameManager>.Instance.MyRequests.Single(r => r.RequestId == requestId);
        Rainbow.Singleton<Rainbow.GameManager>.Instance.MyRequests.Remove(targetRequest);

        // Cleanup runs with no delay here, while SendLife waits 0.1 s before the same cleanup.
        StartCoroutine(HandleScrollViewUi(requestUi));
    }

    // Notice Request doesn't send each user themself
    public void SendLife(string fromId, string requestId, GameObject requestUi)
    {
        if (fromId == string.Empty || requestId == string.Empty)
        {
            return;
        }

        // Respond Facebook to send life to request creator
        List<string> to = new List<string>();
        to.Add(fromId);
        // A life is sent only to the sender of this request, and then the answered request is
        // deleted.
        Rainbow.FacebookWrapper.AppRequest(Rainbow.RequestType.SENDLIFE, to);
        Rainbow.FacebookWrapper.DeleteAppRequest(requestId);

        // Remove the request from Request
        Rainbow.Request targetRequest = Rainbow.Singleton<Rainbow.GameManager>.Instance.MyRequests.Single(r => r.RequestId == requestId);
        Rainbow.Singleton<Rainbow.GameManager>.Instance.MyRequests.Remove(targetRequest);

        StartCoroutine(HandleScrollViewUi(requestUi, 0.1f));
    }

    IEnumerator HandleScrollViewUi(GameObject requestUi, float delay = 0)
    {
        yield return new WaitForSeconds(delay);

        // The index is read before hiding so that later rows can be found. Hiding the row first
        // also keeps it out of the active count below.
        int index = requestUi.transform.GetSiblingIndex();
        requestUi.SetActive(false);
        foreach (Transform uiTransform in FacebookRequestContent.transform)
        {
            if (uiTransform.GetSiblingIndex() > index)
            {
                // Each later row slides up one row height over 0.3 s, closing the gap left by the
                // hidden row.
                StartCoroutine(Rainbow.Utility.MoveOverSecondsForUi(uiTransform.gameObject, uiTransform.localPosition + new Vector3(0, requestUiheight, 0), 0.3f));
            }
        }
        
        // Update scroll view size
        int activeChildren = 0;
        foreach (Transform uiTransform in FacebookRequestContent.transform)
        {
            if (uiTransform.gameObject.activeSelf)
            {
                ++activeChildren;
            }
        }
        
        // When the last row goes, the message panel switches to the logged-in no-request view.
        if (activeChildren == 0)
        {
            // Show No Request Ui
            SetMessagePanelObject(MessagePanelStatus.FacebookIsLoggedIn);
        }
        else
        {
            float sizeY = activeChildren * requestUiheight;
            RectTransform scrollViewContentRectTransform = FacebookRequestContent.GetComponent<RectTransform>();
            scrollViewContentRectTransform.sizeDelta = new Vector3(scrollViewContentRectTransform.sizeDelta.x, sizeY);
        }

        // Destory RequestUi
        Destroy(requestUi);
    }

    /// <summary>
    /// The status selects the login object. The sound and music pairs are always reset from
    /// GameManager, so every status, None included, refreshes the toggles.
    /// </summary>
    void SetSettingPanelObject(SettingPanelStatus status)
    {
        // Set all object not visible
        foreach (GameObject panelObject in SettingPanelObjects)
        {
            panelObject.SetActive(false);
        }

        // Set particular object turn on;
        if (status == SettingPanelStatus.None)
        {
        }
        else if (status == SettingPanelStatus.FacebookIsNotLoggedIn)
        {
            SettingPanelObjects[0].SetActive(true);
        }
        else if (status == SettingPanelStatus.FacebookIsLoggedIn)
        {
            SettingPanelObjects[1].SetActive(true);
        }

        // Sound On
        if (Rainbow.Singleton<Rainbow.GameManager>.Instance.SoundOn)
        {
            SettingPanelObjects[2].SetActive(true);
            SettingPanelObjects[3].SetActive(false);
        }
        else
        {
            SettingPanelObjects[2].SetActive(false);
            SettingPanelObjects[3].SetActive(true);
        }

        // Music On
        if (Rainbow.Singleton<Rainbow.GameManager>.Instance.MusicOn)
        {
            SettingPanelObjects[4].SetActive(true);
            SettingPanelObjects[5].SetActive(false);
        }
        else
        {
            SettingPanelObjects[4].SetActive(false);
            SettingPanelObjects[5].SetActive(true);
        }
    }

    public void FacebookLogoutButtonOnClick()
    {
        Singleton<SoundManager>.Instance.playButtonClick();
        // mLoadFinish is set again so that a later login and Complete load refresh the panels.
        Rainbow.FacebookWrapper.LogOut(OnFacebookLogOutComplete);
        mLoadFinish = true;
    }

    private void OnFacebookLogOutComplete()
    {
        // After logout completes, this signs out of Firebase, spawns the disconnected popup on the
        // canvas if one is found, and switches the settings panel to the logged-out view.
        Rainbow.FirebaseWrapper.SignOut();
        GameObject canvas = Rainbow.Utility.FindCanvas();
        if (canvas)
        {
            Transform popupObject = DarkTonic.PoolBoss.PoolBoss.Spawn("Disconnected Popup", Vector3.zero, Quaternion.identity, canvas.transform);
            popupObject.GetComponent<RectTransform>().localScale = Vector3.one;
            popupObject.GetComponent<RectTransform>().localPosition = Vector3.zero;
            popupObject.GetComponent<DisconnectedPopup>().Show();
        }

        SetSettingPanelObject(SettingPanelStatus.FacebookIsNotLoggedIn);
    }

    public void SoundButtonOnClick()
    {
        Singleton<SoundManager>.Instance.playButtonClick();
        // Flips SoundOn, saves it as 1 or 0, swaps which icon of the pair is visible, then calls
        // SoundManager refresh to apply the change.
        if (Rainbow.Singleton<Rainbow.GameManager>.Instance.SoundOn)
        {
            Rainbow.Singleton<Rainbow.GameManager>.Instance.SoundOn = false;
            PlayerPrefs.SetInt(Rainbow.ResourcePrefab.PrefsSoundOn, 0);
            PlayerPrefs.Save();
            SettingPanelObjects[2].SetActive(false);
            SettingPanelObjects[3].SetActive(true);
        }
        else
        {
            Rainbow.Singleton<Rainbow.GameManager>.Instance.SoundOn = true;
            PlayerPrefs.SetInt(Rainbow.ResourcePrefab.PrefsSoundOn, 1);
            PlayerPrefs.Save();
            SettingPanelObjects[2].SetActive(true);
            SettingPanelObjects[3].SetActive(false);
        }
        Singleton<SoundManager>.Instance.refresh();
    }

    public void MusicButtonOnClick()
    {
        Singleton<SoundManager>.Instance.playButtonClick();
        // Same pattern as SoundButtonOnClick, for MusicOn and objects 4 and 5.
        if (Rainbow.Singleton<Rainbow.GameManager>.Instance.MusicOn)
        {
            Rainbow.Singleton<Rainbow.GameManager>.Instance.MusicOn = false;
            PlayerPrefs.SetInt(Rainbow.ResourcePrefab.PrefsMusicOn, 0);
            PlayerPrefs.Save();
            SettingPanelObjects[4].SetActive(false);
            SettingPanelObjects[5].SetActive(true);
        }
        else
        {
            Rainbow.Singleton<Rainbow.GameManager>.Instance.MusicOn = true;
            PlayerPrefs.SetInt(Rainbow.ResourcePrefab.PrefsMusicOn, 1);
            PlayerPrefs.Save();
            SettingPanelObjects[4].SetActive(true);
            SettingPanelObjects[5].SetActive(false);
        }
        Singleton<SoundManager>.Instance.refresh();
    }
}
