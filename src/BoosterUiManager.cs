using Rainbow;
using TMPro;
using UnityEngine;

/// <summary>
/// On "Hammer Booster", "Horizontal Booster" and "Vertical Booster": the number left of that
/// booster, or the buy sign when none is left. BoosterManager sets these after each use.
/// </summary>
public class BoosterUiManager : MonoBehaviour
{
    public GameObject BuyItem;
    public GameObject NumberBlock;
    public TextMeshProUGUI NumberText;

    /// <summary>
    /// Shows the saved count when the level starts; the object names are those Utility finds them
    /// by.
    /// </summary>
    private void Start()
    {
        if (gameObject.name == "Hammer Booster")
        {
            UpdateCount(Rainbow.Singleton<Rainbow.GameManager>.Instance.SingleBooster);
        }
        else if (gameObject.name == "Horizontal Booster")
        {
            UpdateCount(Rainbow.Singleton<Rainbow.GameManager>.Instance.HorizontalBooster);
        }
        else if (gameObject.name == "Vertical Booster")
        {
            UpdateCount(Rainbow.Singleton<Rainbow.GameManager>.Instance.VerticalBooster);
        }
    }

    public void UpdateCount(int count)
    {
        if (count > 0)
        {
            BuyItem.SetActive(false);
            NumberBlock.SetActive(true);
            NumberText.text = count.ToString();
        }
        else
        {
            BuyItem.SetActive(true);
            NumberBlock.SetActive(false);
        }
    }
}
