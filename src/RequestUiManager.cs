/*
 * Backs one row of the request list. SetInfo fills the row from a Request, and the two buttons
 * pass the row's ids and its own GameObject to MenuBarManager, which does the life transfer. The
 * menu bar group is looked up once in Start; if none is found, the buttons only play the click
 * sound.
 */
using Rainbow;
using UnityEngine;
using UnityEngine.UI;
using dortatia;

public class RequestUiManager : MonoBehaviour
{
    public string RequestId;
    public string FromId;
    public RawImage FromProfileImage;
    private GameObject MenuBarGroup;

    private void Start()
    {
        MenuBarGroup = Utility.FindMenuBarGroup();
    }

    public void SetInfo(Request request)
    {
        RequestId = request.RequestId;
        FromId = request.FromId;
        FromProfileImage.texture = Rainbow.Singleton<Rainbow.GameManager>.Instance.FriendProfilePicture(request.FromId);
    }

    public void GetLifeOnClick()
    {
        dortatia.Singleton<SoundManager>.Instance.playButtonClick();
        if (MenuBarGroup)
        {
            MenuBarGroup.GetComponent<MenuBarManager>().GetLife(RequestId, gameObject);
        }
    }

    public void SendLifeOnClick()
    {
        dortatia.Singleton<SoundManager>.Instance.playButtonClick();
        if (MenuBarGroup)
        {
            MenuBarGroup.GetComponent<MenuBarManager>().SendLife(FromId, RequestId, gameObject);
        }
    }
}
