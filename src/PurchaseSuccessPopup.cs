/*
 * Passes Show on to the linked PopupManager, which animates the popup in and registers it.
 */
using Rainbow;
using UnityEngine;

public class PurchaseSuccessPopup : MonoBehaviour
{
    public PopupManager Popup;

    public void Show()
    {
        Popup.Show();
    }
}
