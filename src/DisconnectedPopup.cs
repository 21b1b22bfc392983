/*
 * Popup for a lost connection; the close button plays a click sound and hides it.
 */
using Rainbow;
using UnityEngine;

public class DisconnectedPopup : MonoBehaviour
{
    public PopupManager Popup;

    public void Show()
    {
        Popup.Show();
    }

    public void CloseButtonOnClick()
    {
        dortatia.Singleton<dortatia.SoundManager>.Instance.playButtonClick();
        Popup.Hide();
    }
}
