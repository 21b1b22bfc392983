using Rainbow;
using UnityEngine;

/// <summary>
/// Shown when the sign-in chain has completed; its PopupManager (Type ConnectSuccessPopup) sets
/// LoadStatus.CompleteUiHandle once it has slid away.
/// </summary>
public class ConnectSuccessPopup : MonoBehaviour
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
