/*
 * Forwards Show to the attached PopupManager, which runs the slide-in and registers the popup.
 */
using Rainbow;
using UnityEngine;

public class PurchaseFailedPopup : MonoBehaviour
{
    public PopupManager Popup;

    public void Show()
    {
        Popup.Show();
    }
}
