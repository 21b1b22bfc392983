/*
 * Handles the rating popup's buttons. A chosen rating is stored in PlayerPrefs and logged. Ratings
 * of 4 or above set OpenStoreURL, which PopupManager reads after the slide-out to open the store
 * page, so a rating of 3 just closes the popup.
 */
using Rainbow;
using UnityEngine;
using dortatia;

public class RatePopup : MonoBehaviour
{
    public PopupManager Popup;
    public bool OpenStoreURL;

    public void Show()
    {
        Popup.Show();
    }

    public void RateButtonOnClick(int rate)
    {
        dortatia.Singleton<SoundManager>.Instance.playButtonClick();
        PlayerPrefs.SetInt(ResourcePrefab.PrefsRateLocal, rate);
        PlayerPrefs.Save();
        if (rate >= 4)
        {
            OpenStoreURL = true;
        }
        dortatia.Singleton<AnalyticsManager>.Instance.logRate(rate);
        Popup.Hide();
    }

    public void DontShowAgainOnClick()
    {
        dortatia.Singleton<SoundManager>.Instance.playButtonClick();
        PlayerPrefs.SetInt(ResourcePrefab.PrefsRateAutoDisable, 1);
        PlayerPrefs.Save();
        Popup.Hide();
    }

    public void CloseButtonOnClick()
    {
        dortatia.Singleton<SoundManager>.Instance.playButtonClick();
        Popup.Hide();
    }
}
