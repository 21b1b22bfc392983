/*
 * Drives a customer target whose order is a list of hidden-item ids with counts, shown through two
 * avatar animators and a counter. The expected call order is reset (which refills the free slot
 * numbers), then addHiddenItem for each entry, then initTarget, then gotoOrderPosition, which
 * walks the avatar in and spawns the first pooled SmallHidden helpers. Each time makeOrder takes
 * an entry down to zero, a waitForCustomer coroutine claims the helper that is available soonest
 * and crushes the item on the board at that helper. It then frees the helper's slot and may spawn
 * a replacement. Once no entries and no waiting coroutines remain, the target removes itself
 * through TargetManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using DarkTonic.PoolBoss;
using TMPro;
using DG;
using DG.Tweening;

namespace dortatia {
    public class HiddenTarget : Targeter
    {
        public TextMeshPro txtCounter;
        public Animator avatar1;                    // go to position and back
        public Animator avatar2;                    // appear and scan
        public string characterName = "Character10";

        /// <summary>
        /// Start point of the walk-in; its mirror across x becomes postOrderPosition, the exit
        /// point.
        /// </summary>
        public Vector2 preOrderPosition = new Vector2(8.25f, 5.75f);
        /// <summary>
        /// A SmallHidden helper with slot number n is placed at orderPositions[n + 1], so helpers
        /// use indexes 1 and 2.
        /// </summary>
        public List<Vector2> orderPositions = new List<Vector2> { new Vector2(-3f, 5.75f), new Vector2(0f, 5.75f), new Vector2(3f, 5.75f) };

        public Transform cupTransform;
        public Transform fruitLevel;
        public Transform targetGroup;

        private bool ready;
        private Vector2 postOrderPosition;
        private int targetCounter;
        private int currentCounter;
        private int delayToCompleted;
        /// <summary>
        /// Entries still to finish; an entry leaves as soon as its count reaches zero in makeOrder.
        /// </summary>
        private List<HiddenItem> itemList = new List<HiddenItem> ();

        // ordering
        private List<SmallHidden> orderingList = new List<SmallHidden> ();
        /// <summary>
        /// Free helper slot numbers, set to 0 and 1 by reset; a spawned helper takes one, and it is
        /// given back after that helper leaves.
        /// </summary>
        private List<int> orderingNumbers = new List<int> ();
        /// <summary>
        /// At most two helpers are on screen at once.
        /// </summary>
        private const int MAX_ORDERING = 2;
        /// <summary>
        /// Number of waitForCustomer coroutines still running; isCompleted stays false while it is
        /// above zero.
        /// </summary>
        private int waitingNumber;

        void Start () {
        }


        void Update () {
            if ( !ready ) {
                return;
            }

            
        }

        /// <summary>
        /// Must follow reset, which clears itemList, and come before initTarget, which reads the
        /// entry count.
        /// </summary>
        public void addHiddenItem (int hiddenId, int count) {
            itemList.Add (new HiddenItem (hiddenId, count));
        }

        public void initTarget () {
            // The counters start at the number of entries, not at the sum of their counts.
            count = targetCounter = currentCounter = itemList.Count;
            updateTargetNumber ();
            delayToCompleted = 0;

            txtCounter.SetText (count.ToString ());
            // Starts one unit below the walk-in point; gotoOrderPosition keeps this offset during
            // the walk and snaps it away on arrival.
            transform.position = preOrderPosition + new Vector2 (0, -1f);
            ready = false;
            postOrderPosition = new Vector2 (-preOrderPosition.x, preOrderPosition.y);

            avatar1.gameObject.SetActive (false);
            avatar2.gameObject.SetActive (false);
            gameObject.SetActive (false);

            // Collapsed so that gotoOrderPosition can pop the counter group in.
            targetGroup.localScale = Vector3.zero;
            waitingNumber = 0;
        }

        public void reset () {
            itemList.Clear ();
            orderingList.Clear ();
            orderingNumbers.Clear ();

            // Refills slot numbers 0 and 1; without them addOrderingItem finds no free slot and
            // spawns nothing.
            for ( int i = 0 ; i < MAX_ORDERING ; i++ ) {
                orderingNumbers.Add (i);
            }
        }

        public class HiddenItem {
            public int hiddenId;
            public int count;

            public HiddenItem (int hiddenId, int count) {
                this.hiddenId = hiddenId;
                this.count = count;
            }
        }


        /// <summary>
        /// Spawns helpers until min(2, remaining entries) are present or no slot number is free,
        /// e.g. with one entry left only one helper is spawned. Each later helper in the loop gets
        /// 500 more delay than the one before it.
        /// </summary>
        public void addOrderingItem (int delay = 0) {
            while ( orderingList.Count < Mathf.Min (MAX_ORDERING, itemList.Count) && orderingNumbers.Count > 0 ) {
                int orderingNumber = orderingNumbers[0];
                orderingNumbers.RemoveAt (0);
                SmallHidden smallHidden = PoolBoss.Spawn ("Small Hidden", orderPositions[orderingNumber + 1], Quaternion.identity, TargetManager.Instance.transform).GetComponent<SmallHidden> ();
                smallHidden.initWithDelay (orderingNumber, delay);
                delay += 500;
                orderingList.Add (smallHidden);
            }
        }
        /// <summary>
        /// Spawns one helper with no delay and no limit check; it needs a free slot number, because
        /// orderingNumbers[0] is out of range on an empty list.
        /// </summary>
        private void addOrderingOnlyItem () {
            int orderingNumber = orderingNumbers[0];
            orderingNumbers.RemoveAt (0);
            SmallHidden smallHidden = PoolBoss.Spawn ("Small Hidden", orderPositions[orderingNumber + 1], Quaternion.identity, TargetManager.Instance.transform).GetComponent<SmallHidden> ();
            smallHidden.initWithDelay (orderingNumber, 0);
            orderingList.Add (smallHidden);
        }
   



        // go to position, active ordering
        public override void gotoOrderPosition (int orderPosition, Vector2 position, int delay = 0) {
            this.orderPosition = orderPosition;
            gameObject.SetActive (true);

            avatar1.gameObject.SetActive (true);
            avatar1.Play (characterName + "_anim1_walking");


            // delay is in milliseconds and is converted to seconds for the interval.
            Sequence sequence = DOTween.Sequence ();
            sequence.SetAutoKill (true);
            if ( delay > 0 ) {
                sequence.AppendInterval (delay * 0.001f);
            }
            // Walk time is 0.2 s per unit from preOrderPosition: index 0 at (-3, 5.75) is 11.25
            // units away, so the walk takes 2.25 s.
            sequence.Append (transform.DOMove (orderPositions[orderPosition] + new Vector2 (0, -1f), Vector2.Distance (orderPositions[orderPosition], preOrderPosition) * 0.2f));
            sequence.AppendCallback (() => {
                // Drops the one-unit walking offset so the standing avatar sits exactly at its
                // slot.
                transform.position = orderPositions[orderPosition];

                avatar1.gameObject.SetActive (false);
                avatar2.gameObject.SetActive (true);
                avatar2.Play (characterName + "_anim2_appear");
                status = Status.WAITING;
            });
            sequence.AppendInterval(0.35f);
            sequence.Append (targetGroup.DOScale (Vector3.one, 0.2f).SetEase (Ease.OutBack));
            // Helpers are spawned only after the counter has popped in, so any waitForCustomer
            // started earlier keeps looping until then.
            sequence.AppendCallback (() => {
                ready = true;
                addOrderingItem ();
            });
        }

        public override bool isCompleted () {
            // Both checks are needed: entries leave itemList at once in makeOrder, but their crush
            // and the helper's exit run 1.5 s or more longer in waitForCustomer.
            return itemList.Count == 0 && waitingNumber == 0;
        }

        public void makeOrder (int hiddenId) {
            // Takes the first entry with this id; an id that is not in the list is ignored.
            HiddenItem foundItem = itemList.Find (x => x.hiddenId == hiddenId);
            if ( foundItem != null ) {
                if ( --foundItem.count == 0 ) {
                    TargetManager.Instance.updateOrderingCounter (1);
                    // The coroutine runs synchronously up to its first yield, so the entry is
                    // already out of itemList when this call returns. A repeated id therefore
                    // cannot find it again.
                    StartCoroutine (waitForCustomer (foundItem, hiddenId));
                }
            }
        }

        public IEnumerator waitForCustomer (HiddenItem hiddenItem, int hiddenId) {
            // Read before the removal. A replacement helper is needed only if at least two entries
            // remain afterwards: 3 entries give true, while 2 give false because the remaining
            // helper already covers the last entry.
            bool addOrdering = (itemList.Count <= MAX_ORDERING) ? false : true;
            itemList.Remove (hiddenItem);
            waitingNumber++;

            // Waits while no helper is free, such as before gotoOrderPosition has spawned them or
            // while other coroutines hold all of them.
            while ( orderingList.Count == 0 ) {
                yield return null;
            }

            // find min time
            int idx = 0;
            // Linear scan for the helper with the earliest available time.
            for ( int i = 1 ; i < orderingList.Count ; i++ ) {
                if ( orderingList[idx].getAvaiableTime () > orderingList[i].getAvaiableTime () ) {
                    idx = i;
                }
            }

            SmallHidden smallHidden = orderingList[idx];
            int orderingNumber = smallHidden.getOrderingNumber ();
            // Removed at once so that a concurrent coroutine cannot claim the same helper.
            orderingList.RemoveAt (idx);

            // The crush starts half a second before the helper's available time; if that time has
            // already passed, there is no wait.
            float delay = smallHidden.getAvaiableTime () - Time.time - 0.5f;
            if ( delay > 0 ) {
                yield return new WaitForSeconds (delay);
            }

            Board.Instance.crushHiddenItem (hiddenId, smallHidden.transform.position);

            yield return new WaitForSeconds (0.5f);
            happy ();
            StartCoroutine (smallHidden.goAway (postOrderPosition));

            yield return new WaitForSeconds (1);
            waitingNumber--;
            updateTargetNumber ();
            // The slot number goes to the back of the free list, and addOrderingOnlyItem takes the
            // front one, which may be a different number.
            orderingNumbers.Add (orderingNumber);
            if ( addOrdering ) {
                addOrderingOnlyItem ();
            }

            if ( isCompleted () ) {
                TargetManager.Instance.removeTarget (this);
            }

            // Balances the increment made in makeOrder.
            TargetManager.Instance.updateOrderingCounter (-1);
            yield return null;
        }

        // animator
        public override void sleep () {
            // Each state handler returns early when already in its state, so the animation is not
            // restarted.
            if (status == Status.SLEEPING) {
                return;
            }
            avatar2.Play(characterName + "_anim2_angry");
            status = Status.SLEEPING;
        }

        public override void lose () {
            if ( status == Status.LOSE ) {
                return;
            }
            avatar2.Play (characterName + "_anim2_lose");
            status = Status.LOSE;
        }

        public override void shaking () {
            if ( status == Status.SAD ) {
                return;
            }
            avatar2.Play (characterName + "_anim2_shaking");
            status = Status.SAD;
        }

        public void happy () {
            avatar2.Play(characterName + "_anim2_happy");
        }


        // move away and destroy
        public override int completeOrder () {
            // Plays the win animation, then after 1 s swaps to the walking avatar, steps down to
            // walking height and walks to postOrderPosition at 0.25 s per unit (5.25 units from
            // index 0 take about 1.31 s) before the object is destroyed. The caller gets 0
            // straight away.
            status = Status.COMPLETED;
            avatar2.Play (characterName + "_anim2_win");

            Sequence sequence = DG.Tweening.DOTween.Sequence ();
            sequence.SetAutoKill (true);
            sequence.SetDelay (1);
            sequence.AppendCallback (() => {
                avatar2.gameObject.SetActive (false);
                avatar1.gameObject.SetActive (true);
                avatar1.Play (characterName + "_anim1_walking");
            });
            sequence.AppendInterval (0.2f);

            sequence.Append (transform.DOMove (orderPositions[orderPosition] + new Vector2 (0, -1f), 0.3f).SetEase (Ease.InBack));
            sequence.Append (transform.DOMove (postOrderPosition + new Vector2 (0, -1f), Vector2.Distance (orderPositions[orderPosition], postOrderPosition) * 0.25f));

            sequence.AppendCallback (() => {
                Destroy (gameObject);
            });
            return 0;
        }

        public override bool isOrdering (Tile tile) {
            // Only tiles that report a crushed hidden item count toward this target.
            return tile.isCrushHidden ();
        }









        private void updateTargetNumber () {
            // Shows the number of remaining entries, not units; at zero the counter group shrinks
            // away after 0.2 s.
            txtCounter.SetText (itemList.Count.ToString ());
            if ( itemList.Count == 0 ) {
                targetGroup.DOScale (Vector3.zero, 0.15f).SetEase (Ease.OutExpo).SetDelay (0.2f);
            }
        }


    }
}
