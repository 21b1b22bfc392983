/*
 * Drives one character that places a milk order: it walks in from preOrderPosition to one of the
 * slot positions, shows a cup and a remaining-count label, fills the cup as matched pieces fly
 * into it, then drinks and walks off to the mirrored exit point. initWithCount must run first,
 * since it resets the counters, hides everything and computes the exit point; gotoOrderPosition
 * then brings it on screen. Each makeOrder call lowers the base count at once but the visible
 * counter only when the flying piece lands, and completeOrder waits for the latest landing before
 * the drinking sequence that ends in Destroy.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace dortatia
{
    public class MilkTarget : Targeter
    {
        public TextMeshPro textCounter;
        public Animator avatar1;
        public Animator avatar2;
        public string characterName = "Character2";

        /// <summary>
        /// Spawn point; the walk-in starts one unit below it, and the exit point is its mirror
        /// across x = 0.
        /// </summary>
        public Vector2 preOrderPosition = new Vector2(8.25F, 5.75F);
        /// <summary>
        /// Slot positions indexed by orderPosition; the character settles at the slot itself and
        /// walks on a line one unit below it.
        /// </summary>
        public List<Vector2> orderPositions = new List<Vector2>(new Vector2[]{
            new Vector2(-3, 5.75F), new Vector2(0, 5.75F), new Vector2(3, 5.75F)
        });

        private bool ready = false;

        /// <summary>
        /// Set by initWithCount to preOrderPosition with x negated, e.g. (8.25, 5.75) becomes
        /// (-8.25, 5.75).
        /// </summary>
        private Vector2 postOrderPosition;

        public Transform cupTransform;
        public Transform fruitLevel;
        public Transform targetGroup;
        /// <summary>
        /// targetCounter keeps the starting total for the fill ratio, while currentCounter lags
        /// count until each flying piece lands.
        /// </summary>
        private int targetCounter;
        private int currentCounter;
        /// <summary>
        /// Longest flight time in milliseconds among pieces still in the air; completeOrder waits
        /// this long before drinking starts.
        /// </summary>
        private int delayToCompleted;


        void Start()
        {
        }

        void Update()
        {

        }

        /// <summary>
        /// Accepts only tiles whose isCrushMilk check is true.
        /// </summary>
        public override bool isOrdering(Tile tile)
        {
            return tile.isCrushMilk();
        }


        /// <summary>
        /// Resets the target for a new order of count pieces and leaves the object inactive and
        /// shrunk, so nothing shows until gotoOrderPosition activates it and scales the cup and
        /// label in.
        /// </summary>
        public void initWithCount(int count)
        {
            this.count = targetCounter = currentCounter = count;
            delayToCompleted = 0;
            textCounter.SetText(count.ToString());
            transform.position = preOrderPosition + new Vector2(0, -1);
            ready = false;
            postOrderPosition = new Vector2(-preOrderPosition.x, preOrderPosition.y);

            avatar1.gameObject.SetActive(false);
            avatar2.gameObject.SetActive(false);
            gameObject.SetActive(false);
            cupTransform.gameObject.SetActive(true);
            // The cup, fill level and label group start at zero scale; the fill uses only its y
            // axis, which updateCount later raises toward 1.
            cupTransform.localScale = Vector3.zero;
            fruitLevel.localScale = new Vector3(1, 0, 1);
            targetGroup.localScale = Vector3.zero;
        }

        /// <summary>
        /// Walks in along the lower line, swaps to the waiting avatar, then hops up into the slot
        /// with an overshoot while the cup and label pop in. delay is in milliseconds.
        /// </summary>
        public override void gotoOrderPosition(int orderPosition, Vector2 position, int delay = 0)
        {
            this.orderPosition = orderPosition;
            gameObject.SetActive(true);
            avatar1.gameObject.SetActive(true);
            avatar1.Play(characterName + "_anim1_walking");

            Sequence sequence = DOTween.Sequence();
            sequence.SetAutoKill(true);
            if (delay > 0)
            {
                sequence.AppendInterval(delay * 0.001F);
            }
            // Walk time is a quarter second per unit between spawn and slot, e.g. slot 0 at (-3,
            // 5.75) from (8.25, 5.75) is 11.25 units, about 2.81 s.
            sequence.Append(transform.DOMove(orderPositions[orderPosition] + new Vector2(0, -1), Vector2.Distance(orderPositions[orderPosition], preOrderPosition) * 0.25F));
            // Status becomes WAITING once the walk ends, before the hop into the slot.
            sequence.AppendCallback(() =>
            {
                avatar1.gameObject.SetActive(false);
                avatar2.gameObject.SetActive(true);
                avatar2.Play(characterName + "_anim2_waiting");
                status = Status.WAITING;
            });
            sequence.Append(transform.DOMove(orderPositions[orderPosition], 0.5F).SetEase(Ease.OutBack));
            // Joined to the hop with its own 0.3 s delay, so the cup pops in near the end of the
            // 0.5 s move.
            sequence.Join(cupTransform.DOScale(new Vector3(0.8235294F, 0.8235294F, 0.8235294F), 0.2F).SetEase(Ease.OutBack).SetDelay(0.3F));
            sequence.Join(targetGroup.DOScale(Vector3.one, 0.2F).SetEase(Ease.OutBack));
            sequence.AppendCallback(() =>
            {
                ready = true;
            });
        }

        /// <summary>
        /// The status guard keeps repeated calls from restarting the same animation.
        /// </summary>
        public override void sleep()
        {
            if (status == Status.SLEEPING)
            {
                return;
            }

            avatar2.Play(characterName + "_anim2_sleeping");
            status = Status.SLEEPING;
        }

        public override void lose()
        {
            if (status == Status.LOSE)
            {
                return;
            }

            avatar2.Play(characterName + "_anim2_after_lose");
            status = Status.LOSE;
        }

        /// <summary>
        /// Shows the sad animation and sets SAD; repeat calls while already SAD do nothing.
        /// </summary>
        public override void shaking()
        {
            if (status == Status.SAD)
            {
                return;
            }

            avatar2.Play(characterName + "_anim2_sad");
            status = Status.SAD;
        }

        /// <summary>
        /// Sends one matched piece from position into the cup and returns its flight time in
        /// milliseconds. count drops now, so the order can count as filled before the piece
        /// arrives; the visible counter drops later in updateCount.
        /// </summary>
        public int makeOrder(Vector2 position)
        {
            count--;
            StartCoroutine(EffectManager.Instance.showFruitFly(0, position, cupTransform.position + new Vector3(0, 0.5F, 0), Item.Type.NONE));
            int duration = (int)(FruitFly.getEstimateTime(position, cupTransform.position + new Vector3(0, 0.5F, 0)) * 1000);
            // Keeps the longest pending flight so completeOrder waits for the last piece to
            // arrive, not the most recent one sent.
            if (delayToCompleted < duration)
            {
                delayToCompleted = duration;
            }

            StartCoroutine(updateCount(duration));
            return duration;
        }

        /// <summary>
        /// Runs when a piece lands: lowers the visible counter, grows the fill, wakes a sleeping
        /// character and bumps the cup and label.
        /// </summary>
        IEnumerator updateCount(int delay)
        {
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay * 0.001F);
            }

            currentCounter--;
            lastMove = 0;
            // When the visible counter has caught up with count, no piece is in flight, so the
            // pending wait is cleared.
            if (currentCounter == count)
            {
                delayToCompleted = 0;
            }

            // Finishing the previous fill tween first makes the new one start from its end value
            // instead of part way.
            if (DOTween.IsTweening(fruitLevel))
            {
                DOTween.Complete(fruitLevel);
            }
            // Fill height is the fraction already delivered, e.g. 4 ordered with 1 left gives (4 -
            // 1) / 4 = 0.75.
            fruitLevel.DOScaleY((float)(targetCounter - currentCounter) / targetCounter, 0.15F);

            if (currentCounter > 0 && status == Status.SLEEPING)
            {
                avatar2.Play(characterName + "_anim2_waiting");
                status = Status.WAITING;
            }

            // Restarting a running tween instead of adding another keeps rapid landings from
            // stacking scale changes on the cup and label.
            if (DOTween.IsTweening(cupTransform))
            {
                DOTween.Restart(cupTransform);
            }
            else
            {
                cupTransform.DOPunchScale(new Vector3(0.15F, 0.15F, 0.15F), 0.15F, 3, 0);
            }

            if (DOTween.IsTweening(targetGroup))
            {
                DOTween.Restart(targetGroup);
            }
            else
            {
                targetGroup.DOShakeScale(0.15F, 0.35F, 3, 90, true);
            }
            textCounter.SetText(currentCounter.ToString());

            // On the last piece the label group shrinks away after a 0.2 s pause.
            if (currentCounter == 0)
            {
                yield return new WaitForSeconds(0.2F);
                targetGroup.DOScale(Vector3.zero, 0.15F).SetEase(Ease.OutExpo);
            }

            yield return null;
        }

        /// <summary>
        /// Starts the drinking and exit sequence after pending pieces land and returns a wait in
        /// milliseconds: the longest pending flight plus a fixed 2500.
        /// </summary>
        public override int completeOrder()
        {
            StartCoroutine(doCompleteOrder(delayToCompleted));
            return delayToCompleted + 2500;
        }

        IEnumerator doCompleteOrder(int delay)
        {
            // The extra 0.15 s matches the length of the landing bump and fill tweens, so they end
            // before the cup is hidden.
            yield return new WaitForSeconds(delay * 0.001F + 0.15F);
            status = Status.COMPLETED;
            avatar2.Play(characterName + "_anim2_drinking");
            cupTransform.gameObject.SetActive(false);

            Sequence sequence = DOTween.Sequence();
            sequence.SetAutoKill(true);
            // Drinking plays for 2 s, the finishing animation for 1 s, then the walking avatar
            // takes over.
            sequence.SetDelay(2);
            sequence.AppendCallback(() =>
            {
                avatar2.Play(characterName + "_anim2_drinking_over");
            });
            sequence.AppendInterval(1);
            sequence.AppendCallback(() =>
            {
                avatar2.gameObject.SetActive(false);
                avatar1.gameObject.SetActive(true);
                avatar1.Play(characterName + "_anim1_walking");
            });
            sequence.AppendInterval(0.2F);
            // Drops one unit back to the walking line, then walks to the exit at a quarter second
            // per unit, e.g. slot 0 at x = -3 to x = -8.25 takes about 1.31 s, and finally
            // destroys itself.
            sequence.Append(transform.DOMove(orderPositions[orderPosition] + new Vector2(0, -1), 0.3F).SetEase(Ease.InBack));
            sequence.Append(transform.DOMove(postOrderPosition + new Vector2(0, -1), Vector2.Distance(orderPositions[orderPosition], postOrderPosition) * 0.25F));
            sequence.AppendCallback(() =>
            {
                Destroy(gameObject);
            });

            yield return null;
        }
    }
}
