/*
 * Offers extra moves when the player runs out. Show opens the popup with the current coin total,
 * and buying spends 25 coins for 5 more moves on the board, then closes the popup. With fewer than
 * 25 coins the shop popup opens over the game UI instead. ShowLosePopup records whether the popup
 * closed without a purchase.
 */
using Rainbow;
using TMPro;
using UnityEngine;

public class OutOfMovePopup : MonoBehaviour
{
    public PopupManager Popup;    
    public TextMeshProUGUI CoinAmount;

    [Header("Control")]
    public bool ShowLosePopup = true;

    public void Show()
    {
        ShowLosePopup = true;
        Popup.Show();
        CoinAmount.SetText(Singleton<GameManager>.Instance.Coin.ToString());        
    }

    public void BuyMoveButtonOnClick()
    {
        dortatia.Singleton<dortatia.SoundManager>.Instance.playButtonClick();
        // Exactly 25 coins is enough; at 24 the shop opens and nothing is spent.
        if (Singleton<GameManager>.Instance.Coin >= 25)
        {
            Singleton<GameManager>.Instance.Coin -= 25;
            Singleton<GameManager>.Instance.SetCoin(Singleton<GameManager>.Instance.Coin);
            CoinAmount.SetText(Singleton<GameManager>.Instance.Coin.ToString());
            GameObject board = Utility.FindBoard();
            if (board)
            {
                int moreMove = 5;
                board.GetComponent<dortatia.Board>().addMoreMove(moreMove);
            }            
            // Set before Hide, so it is already false when the popup closes.
            ShowLosePopup = false;
            Popup.Hide();
        }
        else
        {
            GameObject gameUi = Utility.FindGameUI();
            if (gameUi)
            {
                Transform shopPopup = DarkTonic.PoolBoss.PoolBoss.Spawn("Shop Popup", Vector3.zero, Quaternion.identity, gameUi.transform);
                shopPopup.GetComponent<RectTransform>().localScale = Vector3.one;
                shopPopup.GetComponent<RectTransform>().localPosition = Vector3.zero;
                shopPopup.GetComponent<ShopPopup>().Show();
            }
        }
    }

    public void UpdateCoinAmount()
    {
        CoinAmount.SetText(Singleton<GameManager>.Instance.Coin.ToString());
    }

    public void CloseButtonOnClick()
    {
        dortatia.Singleton<dortatia.SoundManager>.Instance.playButtonClick();
        Popup.Hide();
    }
}
