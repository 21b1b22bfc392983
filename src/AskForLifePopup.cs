using Rainbow;
using TMPro;
using UnityEngine;
using dortatia;

/// <summary>
/// Offered when lives run out: buy a refill with coins or ask friends for lives. On the map the
/// buttons go through MapSceneManager, whose BuyLife and AskForLife wait for this popup to close;
/// in Gameplay, which has no MapSceneManager, the same is done here.
/// </summary>
public class AskForLifePopup : MonoBehaviour
{
    public PopupManager Popup;
    public TextMeshProUGUI RefillMessageTextMeshPro;

    // The price and the lives of MapSceneManager.BuyLife.
    private const int LifePrice = 25;
    private const int LifeAmount = 5;

    public void Show()
    {
        Popup.Show();
        RefillMessageTextMeshPro.SetText(string.Format(ResourcePrefab.StringRefillMessage, LifeAmount, LifePrice));
    }

    public void BuyLifeButtonOnClick()
    {
        dortatia.Singleton<SoundManager>.Instance.playButtonClick();
        // With fewer coins than the price the shop opens and this popup stays open, as in
        // OutOfMovePopup.
        if (Rainbow.Singleton<Rainbow.GameManager>.Instance.Coin >= LifePrice)
        {
            dortatia.Singleton<AnalyticsManager>.Instance.logAskForLife("Buy Life");
            GameObject mapSceneManager = Utility.FindMapSceneManager();
            if (mapSceneManager)
            {
                mapSceneManager.GetComponent<MapSceneManager>().BuyLife();
            }
            else
            {
                Rainbow.Singleton<Rainbow.GameManager>.Instance.Coin -= LifePrice;
                Rainbow.Singleton<Rainbow.GameManager>.Instance.SetCoin(Rainbow.Singleton<Rainbow.GameManager>.Instance.Coin);
                Rainbow.Singleton<Rainbow.GameManager>.Instance.AddLife(LifeAmount);
                Rainbow.Singleton<Rainbow.GameManager>.Instance.SaveLifeInfo();
            }
            Popup.Hide();
        }
        else
        {
            GameObject canvas = null;
            if (Rainbow.Singleton<Rainbow.GameManager>.Instance.ActiveSceneName == "Map Scene")
            {
                canvas = Utility.FindCanvas();
            }
            else if (Rainbow.Singleton<Rainbow.GameManager>.Instance.ActiveSceneName == "Gameplay")
            {
                canvas = Utility.FindGameUI();
            }

            if (canvas)
            {
                Transform shopPopup = DarkTonic.PoolBoss.PoolBoss.Spawn("Shop Popup", Vector3.zero, Quaternion.identity, canvas.transform);
                shopPopup.GetComponent<RectTransform>().localScale = Vector3.one;
                shopPopup.GetComponent<RectTransform>().localPosition = Vector3.zero;
                shopPopup.GetComponent<ShopPopup>().Show();
            }
        }
    }

    public void AskForLifeButtonOnClick()
    {
        dortatia.Singleton<SoundManager>.Instance.playButtonClick();
        dortatia.Singleton<AnalyticsManager>.Instance.logAskForLife("Ask For Life");
        GameObject mapSceneManager = Utility.FindMapSceneManager();
        if (mapSceneManager)
        {
            mapSceneManager.GetComponent<MapSceneManager>().AskForLife();
        }
        else if (FacebookWrapper.IsLoggedIn())
        {
            FacebookWrapper.AppRequest(RequestType.ASKFOR, null);
        }
        else
        {
            FacebookWrapper.PromptForLogin(null);
        }
        Popup.Hide();
    }

    public void CloseButtonOnClick()
    {
        dortatia.Singleton<SoundManager>.Instance.playButtonClick();
        Popup.Hide();
    }
}
