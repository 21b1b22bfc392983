using Rainbow;
using UnityEngine;

/// <summary>
/// Shown while a coin pack is bought; its PopupManager (Type ConnectingStorePopup) starts
/// ShopManager.BuyCoinPack when it has slid in, and ShopManager hides it with the result.
/// </summary>
public class ConnectingStorePopup : MonoBehaviour
{
    public PopupManager Popup;

    public void Show()
    {
        Popup.Show();
    }
}
