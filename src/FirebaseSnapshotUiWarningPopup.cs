/*
 * Settles which copy of saved progress wins after the cloud snapshot has loaded. The cloud choice
 * applies the database snapshot to the game and refreshes the map and coin display. The local
 * choice uploads local data to the database first. Both paths then set LoadManager's status to the
 * step just finished and start its friend snapshot load, so the friend load always follows the
 * chosen sync.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using Rainbow;

public class FirebaseSnapshotUiWarningPopup : MonoBehaviour
{
    public PopupManager Popup;

    public void Show()
    {
        Popup.Show();
    }

    public void LoadFromCloudButtonOnClick()
    {
        dortatia.Singleton<dortatia.SoundManager>.Instance.playButtonClick();

        Popup.Hide();

        Singleton<GameManager>.Instance.LoadFromDatabase();

        // The map UI refresh runs only when a map scene manager is found, and the coin text only
        // when a header bar is found as well.
        if (Utility.FindMapSceneManager())
        {
            Utility.FindMapSceneManager().GetComponent<MapSceneManager>().HandleLevelUi();

            if (Utility.FindHeaderBarGroup())
            {
                Utility.FindHeaderBarGroup().GetComponent<HeaderBarGroup>().CoinAmountTextMeshPro.SetText(Singleton<GameManager>.Instance.Coin.ToString());
            }
        }

        Singleton<LoadManager>.Instance.Status = LoadStatus.LoadLocalDatabaseComplete;
        // The coroutine is hosted on LoadManager, so how long it runs does not depend on this
        // popup.
        Singleton<LoadManager>.Instance.StartCoroutine(Singleton<LoadManager>.Instance.LoadFriendFirebaseSnapshot());
    }

    public void LoadFromLocalButtonOnClick()
    {
        dortatia.Singleton<dortatia.SoundManager>.Instance.playButtonClick();

        Popup.Hide();

        StartCoroutine(SaveFromLocalToDatabase());
    }

    private IEnumerator SaveFromLocalToDatabase()
    {
        yield return StartCoroutine(FirebaseWrapper.SaveToDatabase());
        // Status is set once the upload coroutine ends, whether or not it failed, because
        // SaveToDatabase logs errors instead of throwing.
        Singleton<LoadManager>.Instance.Status = LoadStatus.SaveCloudDatabaseComplete;
        Singleton<LoadManager>.Instance.StartCoroutine(Singleton<LoadManager>.Instance.LoadFriendFirebaseSnapshot());
    }

}
