/*
 * Runs the in-game settings popup: showing it, toggling sound and music, opening the rating popup,
 * and leaving or restarting the level. Sound and music flags live on GameManager and are also
 * written to PlayerPrefs. Each toggle ends with SoundManager.refresh so the change takes effect.
 * Home and replay end the board through gameOver before changing scene.
 */
using Rainbow;
using UnityEngine;
using dortatia;

public class SettingPopup : MonoBehaviour
{
    public PopupManager Popup;
    public GameObject SoundButton;
    public GameObject SoundOffButton;
    public GameObject MusicButton;
    public GameObject MusicOffButton;

    public void Show()
    {
        Popup.Show();
        // Each flag drives a pair of buttons, exactly one of which is active.
        if (Rainbow.Singleton<Rainbow.GameManager>.Instance.SoundOn)
        {
            SoundButton.SetActive(true);
            SoundOffButton.SetActive(false);
        }
        else
        {
            SoundButton.SetActive(false);
            SoundOffButton.SetActive(true);
        }
        if (Rainbow.Singleton<Rainbow.GameManager>.Instance.MusicOn)
        {
            MusicButton.SetActive(true);
            MusicOffButton.SetActive(false);
        }
        else
        {
            MusicButton.SetActive(false);
            MusicOffButton.SetActive(true);
        }
    }

    public void SoundButtonOnClick()
    {
        dortatia.Singleton<SoundManager>.Instance.playButtonClick();
        if (Rainbow.Singleton<Rainbow.GameManager>.Instance.SoundOn)
        {
            // The flag, the saved PlayerPrefs value and the visible button are switched together
            // so they stay in step; refresh below then applies the new flag.
            Rainbow.Singleton<Rainbow.GameManager>.Instance.SoundOn = false;
            PlayerPrefs.SetInt(ResourcePrefab.PrefsSoundOn, 0);
            PlayerPrefs.Save();
            SoundButton.SetActive(false);
            SoundOffButton.SetActive(true);
        }
        else
        {
            Rainbow.Singleton<Rainbow.GameManager>.Instance.SoundOn = true;
            PlayerPrefs.SetInt(ResourcePrefab.PrefsSoundOn, 1);
            PlayerPrefs.Save();
            SoundButton.SetActive(true);
            SoundOffButton.SetActive(false);
        }
        dortatia.Singleton<dortatia.SoundManager>.Instance.refresh();
    }

    public void MusicButtonOnClick()
    {
        dortatia.Singleton<SoundManager>.Instance.playButtonClick();
        if (Rainbow.Singleton<Rainbow.GameManager>.Instance.MusicOn)
        {
            Rainbow.Singleton<Rainbow.GameManager>.Instance.MusicOn = false;
            PlayerPrefs.SetInt(ResourcePrefab.PrefsMusicOn, 0);
            PlayerPrefs.Save();
            MusicButton.SetActive(false);
            MusicOffButton.SetActive(true);
        }
        else
        {
            Rainbow.Singleton<Rainbow.GameManager>.Instance.MusicOn = true;
            PlayerPrefs.SetInt(ResourcePrefab.PrefsMusicOn, 1);
            PlayerPrefs.Save();
            MusicButton.SetActive(true);
            MusicOffButton.SetActive(false);
        }
        dortatia.Singleton<dortatia.SoundManager>.Instance.refresh();
    }

    public void RateButtonOnClick()
    {
        dortatia.Singleton<SoundManager>.Instance.playButtonClick();
        GameObject gameUI = Utility.FindGameUI();
        if (gameUI)
        {
            // The rate popup opens over this one, and this popup stays in PopupObjects, so the
            // board remains paused until both are closed.
            Transform ratePopup = DarkTonic.PoolBoss.PoolBoss.Spawn("Rate Popup", Vector3.zero, Quaternion.identity, gameUI.transform);
            ratePopup.GetComponent<RectTransform>().localScale = Vector3.one;
            ratePopup.GetComponent<RectTransform>().localPosition = Vector3.zero;
            ratePopup.GetComponent<RatePopup>().Show();
        }
    }

    public void HomeButtonOnClick()
    {
        GameObject board = Utility.FindBoard();
        board.GetComponent<Board>().gameOver();
        dortatia.Singleton<SoundManager>.Instance.playButtonClick();
        // Unregistering is done here because the scene change bypasses Hide and OnHide.
        Popup.RemoveFromGameManager();
        Transition.LoadScene("Map Scene");
    }

    public void ReplayButtonOnClick()
    {
        GameObject board = Utility.FindBoard();
        // gameOver runs before the life check, so the current board is ended even when no life is
        // left and the ask-for-life popup appears instead.
        board.GetComponent<Board>().gameOver();
        dortatia.Singleton<SoundManager>.Instance.playButtonClick();
        // With lives left the scene reloads, and PlaySceneManager.Start then takes one life, so 3
        // lives become 2.
        if (Rainbow.Singleton<Rainbow.GameManager>.Instance.LifeCount > 0)
        {
            Popup.RemoveFromGameManager();
            Transition.LoadScene("Gameplay");
        }
        else
        {
            GameObject gameUI = Utility.FindGameUI();
            if (gameUI)
            {
                Transform askForLifePopup = DarkTonic.PoolBoss.PoolBoss.Spawn("Ask For Life Popup", Vector3.zero, Quaternion.identity, gameUI.transform);
                askForLifePopup.GetComponent<RectTransform>().localScale = Vector3.one;
                askForLifePopup.GetComponent<RectTransform>().localPosition = Vector3.zero;
                askForLifePopup.GetComponent<AskForLifePopup>().Show();
            }
        }
    }

    public void CloseButtonOnClick()
    {
        dortatia.Singleton<SoundManager>.Instance.playButtonClick();
        // Closing goes through PopupManager.Hide, whose OnHide resumes the board when this is the
        // last popup.
        Popup.Hide();
    }
}
