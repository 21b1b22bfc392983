using System.Collections;
using Rainbow;
using UnityEngine;

/// <summary>
/// Shown while the sign-in chain runs; LoadManager hides it one second after the chain completes,
/// or at once on a login error.
/// </summary>
public class ConnectingFacebookPopup : MonoBehaviour
{
    public PopupManager Popup;

    public void Show()
    {
        Popup.Show();
        StartCoroutine(StartCloseAfterConnectTime());
    }

    /// <summary>
    /// A chain that stops without an event (GetMyFriend only logs its error) would leave this popup
    /// open for good, so after GameManager.ConnectFacebookTime seconds it closes itself,
    /// unless it is gone already or LoadManager is about to hide it (Complete) or has hidden it
    /// (CompleteUiHandle, FacebookLogInError).
    /// </summary>
    private IEnumerator StartCloseAfterConnectTime()
    {
        yield return new WaitForSeconds(Rainbow.Singleton<Rainbow.GameManager>.Instance.ConnectFacebookTime);

        LoadStatus status = Rainbow.Singleton<LoadManager>.Instance.Status;
        if (Rainbow.Singleton<Rainbow.GameManager>.Instance.GetPopupObject(PopupObjectType.ConnectingFacebookPopup) != null
            && status != LoadStatus.Complete
            && status != LoadStatus.CompleteUiHandle
            && status != LoadStatus.FacebookLogInError)
        {
            Popup.Hide();
        }
    }
}
