/*
 * Short win banner: Show opens it at once, and Hide closes it one second later from a coroutine on
 * this object.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

using Rainbow;

public class WinMessagePopup : MonoBehaviour
{
    public PopupManager Popup;

    public void Show()
    {
        Popup.Show();
    }

    public void Hide()
    {
        StartCoroutine(StartHide());
    }

    private IEnumerator StartHide()
    {
        yield return new WaitForSeconds(1);
        Popup.Hide();
    }
}
