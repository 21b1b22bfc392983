/*
 * Shop popup buttons. Buying stores the pack number on ShopManager, starts its connecting popup
 * and hides this one; ShopManager waits for this hide to finish before it shows its own popup.
 */
using UnityEngine;
using UnityEngine.UI;

using DarkTonic.PoolBoss;
using Rainbow;
using dortatia;

public class ShopPopup : MonoBehaviour
{
    public PopupManager Popup;

    public void Show()
    {
        Popup.Show();
    }

    public void BuyButtonOnClick(int pack)
    {
        dortatia.Singleton<SoundManager>.Instance.playButtonClick();
        Rainbow.Singleton<ShopManager>.Instance.SelectedPack = pack;
        Rainbow.Singleton<ShopManager>.Instance.ShowConnectingStorePopup();
        Popup.Hide();
    }

    public void CloseButtonOnClick()
    {
        dortatia.Singleton<SoundManager>.Instance.playButtonClick();
        Popup.Hide();
    }
}
