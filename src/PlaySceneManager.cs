/*
 * Sets up the gameplay scene on load and opens the settings popup from the pause button. Start
 * starts the gameplay music, records the active scene name and takes one life for this attempt.
 * The pause path plays a click and then spawns a pooled settings popup under the game UI.
 */
using UnityEngine;

public class PlaySceneManager : MonoBehaviour
{

    private void Start()
    {
        dortatia.Singleton<dortatia.SoundManager>.Instance.playGameplayMusic();

        Rainbow.Singleton<Rainbow.GameManager>.Instance.ActiveSceneName = "Gameplay";

        Rainbow.Singleton<Rainbow.GameManager>.Instance.ReduceLife(1);
    }

    public void PauseButtonOnClick()
    {
        dortatia.Singleton<dortatia.SoundManager>.Instance.playButtonClick();
        ShowSettingPopup();
    }

    private void ShowSettingPopup()
    {
        GameObject gameUI = Rainbow.Utility.FindGameUI();
        if (gameUI)
        {
            Transform settingPopup = DarkTonic.PoolBoss.PoolBoss.Spawn("Setting Popup", Vector3.zero, Quaternion.identity, gameUI.transform);
            settingPopup.GetComponent<RectTransform>().localScale = Vector3.one;
            settingPopup.GetComponent<RectTransform>().localPosition = Vector3.zero;
            settingPopup.GetComponent<SettingPopup>().Show();
        }
    }
}
