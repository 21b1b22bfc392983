/*
 * Shows the shared GameManager coin count in a header text and, on the buy-coin button, spawns the
 * pooled shop popup under the scene canvas.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using DarkTonic.PoolBoss;
using Rainbow;
using dortatia;

public class HeaderBarGroup : MonoBehaviour
{
	public TextMeshProUGUI CoinAmountTextMeshPro;

	void Start ()
	{
		CoinAmountTextMeshPro.SetText(Rainbow.Singleton<Rainbow.GameManager>.Instance.Coin.ToString());
	}
	
	public void BuyCoinButtonOnClick ()
	{
		dortatia.Singleton<SoundManager>.Instance.playButtonClick();
		
		GameObject canvas = Utility.FindCanvas();
		if (canvas)
		{
			Transform popupTransform = PoolBoss.Spawn("Shop Popup", Vector3.zero, Quaternion.identity, canvas.transform);
			// Scale and local position are forced to one and zero after spawning, so the popup
			// sits centred at its natural size.
			popupTransform.GetComponent<RectTransform>().localScale = Vector3.one;
			popupTransform.GetComponent<RectTransform>().localPosition = Vector3.zero;
			popupTransform.GetComponent<ShopPopup>().Show();
		}
	}

	/// <summary>
	/// The text is otherwise only read in Start, so callers must call this after changing Coin.
	/// </summary>
	public void UpdateCoinAmount ()
	{
		CoinAmountTextMeshPro.SetText(Rainbow.Singleton<Rainbow.GameManager>.Instance.Coin.ToString());
	}
}
