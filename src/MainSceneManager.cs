/*
 * Runs the title scene: starts menu music, records the scene name in GameManager, then initialises
 * LoadManager and the Facebook wrapper in that order. It hides the Facebook login button if
 * already logged in, or once LoadManager reports Complete. Escape quits the app, and Play moves to
 * the map scene.
 */
using Facebook.Unity;
using Rainbow;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainSceneManager : MonoBehaviour
{
    public TextMeshProUGUI StatusTextMeshPro;
    public UnityEngine.UI.Button LoginWithFacebook;
    public UnityEngine.UI.Button Play;

    /// <summary>
    /// Latch that hides the login button only on the first frame the load status is Complete; it is
    /// never set again here.
    /// </summary>
    private bool mLoadFinish = true;

    void Start()
    {
        // Sound
        dortatia.Singleton<dortatia.SoundManager>.Instance.playMenuMusic();

        Singleton<GameManager>.Instance.ActiveSceneName = SceneManager.GetActiveScene().name;

        Singleton<LoadManager>.Instance.Init();
        
        FacebookWrapper.Init();

        if (FacebookWrapper.IsLoggedIn())
        {
            LoginWithFacebook.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }

        if (mLoadFinish && Singleton<LoadManager>.Instance.Status == LoadStatus.Complete)
        {
            mLoadFinish = false;
            LoginWithFacebook.gameObject.SetActive(false);
        }
    }

    public void LoginWithFacebookOnClick()
    {
        dortatia.Singleton<dortatia.SoundManager>.Instance.playButtonClick();
        FacebookWrapper.PromptForLogin(null);
    }

    public void PlayOnClick()
    {
        dortatia.Singleton<dortatia.SoundManager>.Instance.playButtonClick();
        Transition.LoadScene("Map Scene");
    }

}
