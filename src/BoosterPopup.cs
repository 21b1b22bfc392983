/*
 * Sells three boosters for 25 coins from one popup class, using the PopupManager's ObjectType to
 * choose the booster. A buy deducts the coins, saves the new coin and booster totals through
 * GameManager's setters, and refreshes the coin text. It then refreshes the matching booster slot
 * found through Utility and hides the popup. When the player is short of coins, a Shop Popup is
 * spawned from PoolBoss under the Game UI, and this popup stays open behind it.
 */
using Rainbow;
using TMPro;
using UnityEngine;
using dortatia;

/// <summary>
/// Offered when a booster with none left is chosen. One class serves the Single, Horizontal and
/// Vertical Booster Popups; the ObjectType of its PopupManager says which booster it sells.
/// </summary>
public class BoosterPopup : MonoBehaviour
{
    public PopupManager Popup;
    public TextMeshProUGUI MyCoinTextMeshPro;

    // 25 coins, as a buy in OutOfMovePopup, for 3 boosters, the count a new player starts with
    // (PersistentData.LoadSingleBooster).
    private const int BoosterPrice = 25;
    private const int BoosterAmount = 3;

    public void Show()
    {
        Popup.Show();
        // The coin text is filled when the popup opens and again after each buy.
        MyCoinTextMeshPro.SetText(Rainbow.Singleton<Rainbow.GameManager>.Instance.Coin.ToString());
    }

    public void BuyButtonOnClick()
    {
        dortatia.Singleton<SoundManager>.Instance.playButtonClick();
        // With fewer coins than the price the shop opens and this popup stays open, as in
        // OutOfMovePopup.
        if (Rainbow.Singleton<Rainbow.GameManager>.Instance.Coin >= BoosterPrice)
        {
            // Coin is reduced first and the new value is then passed to SetCoin: 40 coins leave
            // 15.
            Rainbow.Singleton<Rainbow.GameManager>.Instance.Coin -= BoosterPrice;
            Rainbow.Singleton<Rainbow.GameManager>.Instance.SetCoin(Rainbow.Singleton<Rainbow.GameManager>.Instance.Coin);
            MyCoinTextMeshPro.SetText(Rainbow.Singleton<Rainbow.GameManager>.Instance.Coin.ToString());

            // Both stay null and 0 unless ObjectType matches one of the three branches below.
            GameObject boosterUi = null;
            int count = 0;
            if (Popup.ObjectType == PopupObjectType.SingleBoosterPopup)
            {
                Rainbow.Singleton<Rainbow.GameManager>.Instance.SingleBooster += BoosterAmount;
                Rainbow.Singleton<Rainbow.GameManager>.Instance.SetSingleBooster(Rainbow.Singleton<Rainbow.GameManager>.Instance.SingleBooster);
                // count is read after the setter, so the slot shows the new total, for example 0 +
                // 3 = 3.
                count = Rainbow.Singleton<Rainbow.GameManager>.Instance.SingleBooster;
                boosterUi = Utility.FindSingleBoosterUI();
            }
            else if (Popup.ObjectType == PopupObjectType.HorizontalBoosterPopup)
            {
                Rainbow.Singleton<Rainbow.GameManager>.Instance.HorizontalBooster += BoosterAmount;
                Rainbow.Singleton<Rainbow.GameManager>.Instance.SetHorizontalBooster(Rainbow.Singleton<Rainbow.GameManager>.Instance.HorizontalBooster);
                count = Rainbow.Singleton<Rainbow.GameManager>.Instance.HorizontalBooster;
                boosterUi = Utility.FindHorizontalBoosterUI();
            }
            else if (Popup.ObjectType == PopupObjectType.VerticalBoosterPopup)
            {
                Rainbow.Singleton<Rainbow.GameManager>.Instance.VerticalBooster += BoosterAmount;
                Rainbow.Singleton<Rainbow.GameManager>.Instance.SetVerticalBooster(Rainbow.Singleton<Rainbow.GameManager>.Instance.VerticalBooster);
                count = Rainbow.Singleton<Rainbow.GameManager>.Instance.VerticalBooster;
                boosterUi = Utility.FindVerticalBoosterUI();
            }

            // When no slot is found, the refresh is skipped; the saved count has already changed.
            if (boosterUi)
            {
                // Starting from a count of 0 or more, count is at least 3 here, so UpdateCount
                // hides the buy sign and shows the number.
                boosterUi.GetComponent<BoosterUiManager>().UpdateCount(count);
            }

            dortatia.Singleton<SoundManager>.Instance.playBuyBooster();
            Popup.Hide();
        }
        else
        {
            // The shop spawns only under the Game UI; without a Game UI nothing opens.
            GameObject gameUi = Utility.FindGameUI();
            if (gameUi)
            {
                Transform shopPopup = DarkTonic.PoolBoss.PoolBoss.Spawn("Shop Popup", Vector3.zero, Quaternion.identity, gameUi.transform);
                // Scale and position are reset after Spawn so the pooled object sits centred at
                // full size under its new parent.
                shopPopup.GetComponent<RectTransform>().localScale = Vector3.one;
                shopPopup.GetComponent<RectTransform>().localPosition = Vector3.zero;
                shopPopup.GetComponent<ShopPopup>().Show();
            }
        }
    }

    public void CloseButtonOnClick()
    {
        dortatia.Singleton<SoundManager>.Instance.playButtonClick();
        Popup.Hide();
    }
}
