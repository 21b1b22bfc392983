using System.Collections.Generic;
using System.Linq;
using Rainbow;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player's and friends' scores on the playing level, highest first, one slot each. Spawned
/// into the FacebookFriends of the Level Target, Win and Lose popups.
/// </summary>
public class FacebookScoreCompare : MonoBehaviour
{
    [Header("Slots (same index in each list)")]
    public List<GameObject> Slots;
    public List<TextMeshProUGUI> NameTextMeshPros;
    public List<TextMeshProUGUI> ScoreTextMeshPros;
    public List<RawImage> ProfilePictures;

    /// <summary>
    /// FriendOnLevel gives every friend who has reached the level, as Facebook id and score; the
    /// friends of FriendToLevel (open level equal to it) are among them already. Slots past the
    /// last score are hidden; scores past the last slot are left out.
    /// </summary>
    public void Show()
    {
        int level = Rainbow.Singleton<Rainbow.GameManager>.Instance.PlayingLevel;
        string myId = Rainbow.Singleton<Rainbow.GameManager>.Instance.FacebookId;

        List<KeyValuePair<string, ulong>> scores = new List<KeyValuePair<string, ulong>>();
        scores.Add(new KeyValuePair<string, ulong>(myId, (ulong)Rainbow.Singleton<Rainbow.GameManager>.Instance.GetLevelScore(level)));
        foreach (ulong[] friendScore in Rainbow.Singleton<Rainbow.GameManager>.Instance.FriendOnLevel(level))
        {
            scores.Add(new KeyValuePair<string, ulong>(friendScore[0].ToString(), friendScore[1]));
        }
        scores = scores.OrderByDescending(s => s.Value).ToList();

        for (int i = 0; i < Slots.Count; i++)
        {
            if (i < scores.Count)
            {
                Slots[i].SetActive(true);
                string id = scores[i].Key;
                if (id == myId)
                {
                    NameTextMeshPros[i].SetText(Rainbow.Singleton<Rainbow.GameManager>.Instance.FacebookName);
                    ProfilePictures[i].texture = Rainbow.Singleton<Rainbow.GameManager>.Instance.FacebookProfilePicture;
                }
                else
                {
                    NameTextMeshPros[i].SetText(Rainbow.Singleton<Rainbow.GameManager>.Instance.FriendName(id));
                    ProfilePictures[i].texture = Rainbow.Singleton<Rainbow.GameManager>.Instance.FriendProfilePicture(id);
                }
                ScoreTextMeshPros[i].SetText(scores[i].Value.ToString());
            }
            else
            {
                Slots[i].SetActive(false);
            }
        }
    }
}
