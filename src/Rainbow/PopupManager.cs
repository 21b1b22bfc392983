/*
 * Drives the slide-in and slide-out of one popup and runs the follow-up action chosen by its Type.
 * Show registers the popup in GameManager.PopupObjects and pauses the board when no other popup is
 * registered. The tween's completion then calls OnShow. Hide tweens the popup out, and OnHide
 * resumes the board when this is the last registered popup. It then unregisters the popup and
 * either despawns the pooled Popup object or loads another scene, depending on Type. The shared
 * PopupObjects list lets stacked popups keep the board paused until the last one closes.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using dortatia;

namespace Rainbow
{
    public class PopupManager : MonoBehaviour
    {
        /// <summary>
        /// Type selects the behavior in OnShow and OnHide, while ObjectType is the key this popup
        /// is registered and later removed under.
        /// </summary>
        public PopupType Type;
        public PopupObjectType ObjectType;
        public GameObject Background;
        /// <summary>
        /// The pooled root handed back to PoolBoss on despawn; type-specific components such as
        /// RatePopup are read from it.
        /// </summary>
        public GameObject Popup;
        public MoveDirection Direction;
        public enum PopupType
        {
            DestroyPopup,
            FirebaseSnapshotUiWarningPopup,
            MenuBarGroup,
            ConnectSuccessPopup,
            ConnectingStorePopup,
            OutOfMovePopup,
            LosePopup,
            WinMessagePopup,
            TargetMessagePopup,
            WinPopup,
            NoMatchesPopup,
            RatePopup
        }

        public enum MoveDirection
        {
            TopToBottom,
            RightToLeft
        }

        public void Show()
        {
            dortatia.Singleton<SoundManager>.Instance.playPopupIn();

            // The count is checked before this popup registers itself, so only the first popup in
            // a stack pauses the board.
            if (Utility.FindBoard() && Singleton<GameManager>.Instance.PopupObjects.Count == 0)
            {
                Utility.FindBoard().GetComponent<Board>().pause();
            }

            AddToGameManager();
            if (Type == PopupType.MenuBarGroup)
            {
                Background.gameObject.SetActive(true);
            }

            if (Direction == MoveDirection.TopToBottom)
            {
                // Snapping to y = 2000 first makes every show start above the view; the OutBack
                // tween then overshoots slightly and settles at the origin in 0.6 s.
                gameObject.transform.localPosition = new Vector3(0, 2000, 0);
                gameObject.transform.DOLocalMove(Vector3.zero, 0.6f).SetEase(Ease.OutBack).OnComplete(OnShow);
            }
            else if (Direction == MoveDirection.RightToLeft)
            {
                // This direction resets no start position, so the tween begins wherever the object
                // sits and ends at x = -840.
                gameObject.transform.DOLocalMove(new Vector3(-840, 0, 0), 0.6f).SetEase(Ease.InBack).OnComplete(OnShow);
            }
        }

        public void Hide()
        {
            dortatia.Singleton<SoundManager>.Instance.playPopupOut();
            if (Direction == MoveDirection.TopToBottom)
            {
                gameObject.transform.DOLocalMove(new Vector3(0, -2000, 0), 0.6f).SetEase(Ease.InBack).OnComplete(OnHide);
            }
            else if (Direction == MoveDirection.RightToLeft)
            {
                gameObject.transform.DOLocalMove(new Vector3(50, 0, 0), 0.6f).SetEase(Ease.OutBack).OnComplete(OnHide);
            }
        }

        private void OnShow()
        {
            // Runs once the slide-in finishes; the store popup starts the coin-pack purchase only
            // after it is fully visible.
            if (Type == PopupType.ConnectingStorePopup)
            {
                Singleton<ShopManager>.Instance.BuyCoinPack();
            }
            else if (Type == PopupType.WinMessagePopup)
            {
                // Message popups hide themselves as soon as they arrive, so they slide in and
                // straight back out.
                Popup.gameObject.GetComponent<WinMessagePopup>().Hide();
            }
            else if (Type == PopupType.TargetMessagePopup)
            {
                Popup.gameObject.GetComponent<TargetMessagePopup>().Hide();
            }
            else if (Type == PopupType.NoMatchesPopup)
            {
                Popup.gameObject.GetComponent<NoMatchesPopup>().Hide();
            }
        }

        private void OnHide()
        {
            // This check runs before RemoveFromGameManager, so a count of 1 means this popup is
            // the only one left and the board can resume. Moving the removal above this line would
            // require testing for 0 instead.
            if (Utility.FindBoard() && Singleton<GameManager>.Instance.PopupObjects.Count == 1)
            {
                Utility.FindBoard().GetComponent<Board>().resume();
            }

            if (Type == PopupType.FirebaseSnapshotUiWarningPopup)
            {
                Background.gameObject.SetActive(false);
            }
            else if (Type == PopupType.MenuBarGroup)
            {
                Background.gameObject.SetActive(false);
                RemoveFromGameManager();
            }
            else if (Type == PopupType.DestroyPopup)
            {
                RemoveFromGameManager();
                Despawn();
            }
            else if (Type == PopupType.ConnectSuccessPopup)
            {
                RemoveFromGameManager();
                Singleton<LoadManager>.Instance.Status = LoadStatus.CompleteUiHandle;
                Despawn();
            }
            else if (Type == PopupType.ConnectingStorePopup)
            {
                RemoveFromGameManager();
                Despawn();
            }
            else if (Type == PopupType.OutOfMovePopup)
            {
                RemoveFromGameManager();
                // Whether to lose is read from the OutOfMovePopup component on the parent object,
                // and the lose popup is spawned before this one is despawned.
                GameObject parentObject = transform.parent.gameObject;
                if (parentObject && parentObject.GetComponent<OutOfMovePopup>().ShowLosePopup)
                {
                    GameObject gameUI = Utility.FindGameUI();
                    if (gameUI)
                    {
                        Transform losePopup = DarkTonic.PoolBoss.PoolBoss.Spawn("Lose Popup", Vector3.zero, Quaternion.identity, gameUI.transform);
                        losePopup.GetComponent<RectTransform>().localScale = Vector3.one;
                        losePopup.GetComponent<RectTransform>().localPosition = Vector3.zero;
                        losePopup.GetComponent<LosePopup>().Show();
                    }
                }
                Despawn();
            }
            else if (Type == PopupType.LosePopup)
            {
                RemoveFromGameManager();
                // Win and lose popups end by returning to the map scene instead of despawning.
                Transition.LoadScene("Map Scene");
            }
            else if (Type == PopupType.WinMessagePopup)
            {
                Background.gameObject.SetActive(false);
                RemoveFromGameManager();
                Despawn();
            }
            else if (Type == PopupType.TargetMessagePopup)
            {
                RemoveFromGameManager();
                Despawn();
            }
            else if (Type == PopupType.WinPopup)
            {
                RemoveFromGameManager();
                Transition.LoadScene("Map Scene");
            }
            else if (Type == PopupType.NoMatchesPopup)
            {
                RemoveFromGameManager();
                Despawn();
            }
            else if (Type == PopupType.RatePopup)
            {
                if (Popup.GetComponent<RatePopup>().OpenStoreURL)
                {
                    // The flag is cleared before the store opens, so a reused pooled RatePopup
                    // does not open the store again on its next close.
                    Popup.GetComponent<RatePopup>().OpenStoreURL = false;
                    Application.OpenURL("market://details?id=com.calvorix.juicedash.free");
                }
                RemoveFromGameManager();
                Despawn();
            }
        }

        /// <summary>
        /// Unregisters and despawns at once, skipping the hide animation, the sound and the board
        /// resume.
        /// </summary>
        public void DestroyPopup()
        {
            RemoveFromGameManager();
            Despawn();
        }

        private void Despawn()
        {
            DarkTonic.PoolBoss.PoolBoss.Despawn(Popup.transform);
        }

        private void AddToGameManager()
        {
            PopupObject popupObject = new PopupObject();
            popupObject.Name = ObjectType.ToString();
            popupObject.Type = ObjectType;
            popupObject.Popup = this;
            Singleton<GameManager>.Instance.PopupObjects.Add(popupObject);
        }

        public void RemoveFromGameManager()
        {
            // Matches on ObjectType only, so with two entries of the same type the first is
            // removed, not necessarily this instance's. The loop exits right after Remove, so the
            // collection is never enumerated once changed.
            foreach (PopupObject popupObject in Singleton<GameManager>.Instance.PopupObjects)
            {
                if (popupObject.Type == ObjectType)
                {
                    Singleton<GameManager>.Instance.PopupObjects.Remove(popupObject);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Entry stored in GameManager.PopupObjects for each shown popup, pairing its ObjectType with
    /// the PopupManager that showed it.
    /// </summary>
    [System.Serializable]
    public class PopupObject
    {
        [SerializeField]
        [HideInInspector]
        private string mName;
        [SerializeField]
        private PopupObjectType mType;
        [SerializeField]
        private PopupManager mPopup;

        public string Name
        {
            get
            {
                return mName;
            }
            set
            {
                mName = value;
            }
        }

        public PopupObjectType Type
        {
            get
            {
                return mType;
            }
            set
            {
                mType = value;
            }
        }

        public PopupManager Popup
        {
            get
            {
                return mPopup;
            }
            set
            {
                mPopup = value;
            }
        }
    }
}
