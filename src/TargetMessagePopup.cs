/*
 * Popup that announces the level goal. Show picks one target panel based on GameManager's current
 * level type and turns the others off, and Hide closes the popup after a delay.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

using Rainbow;

public class TargetMessagePopup : MonoBehaviour
{
    public PopupManager Popup;
    public GameObject OrderTarget;
    public GameObject ChocolateTarget;
    public GameObject HiddenTarget;
    public GameObject BossTarget;

    public void Show()
    {
        Popup.Show();

        if (Singleton<GameManager>.Instance.PlayingLevelType == LevelType.Order)
        {
            OrderTarget.SetActive(true);
            ChocolateTarget.SetActive(false);
            HiddenTarget.SetActive(false);
            BossTarget.SetActive(false);
        }
        else if (Singleton<GameManager>.Instance.PlayingLevelType == LevelType.Chocolate)
        {
            OrderTarget.SetActive(false);
            ChocolateTarget.SetActive(true);
            HiddenTarget.SetActive(false);
            BossTarget.SetActive(false);
        }
        else if (Singleton<GameManager>.Instance.PlayingLevelType == LevelType.IceCream)
        {
            OrderTarget.SetActive(false);
            ChocolateTarget.SetActive(false);
            HiddenTarget.SetActive(true);
            BossTarget.SetActive(false);
        }
        else if (Singleton<GameManager>.Instance.PlayingLevelType == LevelType.Fighting)
        {
            OrderTarget.SetActive(false);
            ChocolateTarget.SetActive(false);
            HiddenTarget.SetActive(false);
            BossTarget.SetActive(true);
        }
        else
        {
            OrderTarget.SetActive(false);
            ChocolateTarget.SetActive(false);
            HiddenTarget.SetActive(false);
            BossTarget.SetActive(false);
        }
    }

    /// <summary>
    /// Returns at once. The popup closes three seconds later from a coroutine, which Unity stops if
    /// this object is deactivated before then.
    /// </summary>
    public void Hide()
    {
        StartCoroutine(StartHide());
    }

    private IEnumerator StartHide()
    {
        yield return new WaitForSeconds(3);
        Popup.Hide();
    }
}
