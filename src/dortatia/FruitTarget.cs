/*
 * Runs one fruit-drink customer, which walks in, shows a cup and a remaining count for one fruit
 * type, takes matching items, then drinks and walks out. The flow is initWithCount, then
 * gotoOrderPosition, then repeated makeOrder calls, then completeOrder. Two counters split the
 * order: count drops as soon as an item is accepted, while currentCounter drops only when that
 * item's fly animation lands in updateCount. Each accepted item adds 1 to the TargetManager
 * ordering counter when it is accepted and removes 1 once it lands. delayToCompleted holds the
 * latest pending landing time, in milliseconds, so completion waits for it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using DG.Tweening;

namespace dortatia
{
    public class FruitTarget : Targeter
    {
        public TextMeshPro textCounter;
        public Animator avatar1;
        public Animator avatar2;
        public string characterName = "Character2";

        public Vector2 preOrderPosition = new Vector2(8.25f, 5.75f);
        public List<Vector2> orderPositions = new List<Vector2>() {
                                                            new Vector2(-3f, 5.75f),
                                                            new Vector2(0f, 5.75f),
                                                            new Vector2(3f, 5.75f)
                                                         };

        public Transform cupTransform;
        public Transform fruitLevel;
        public Transform targetGroup;
        private bool ready = false;
        private Vector2 postOrderPosition;

        private int targetCounter;
        private int currentCounter;
        private int delayToCompleted = 0;
        public Item.Type fruitType;

        // Use this for initialization
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {

        }

        public void initWithCount(int count)
        {
            // All three counters start equal. targetCounter stays fixed as the denominator for the
            // fill level.
            this.count = targetCounter = currentCounter = count;
            delayToCompleted = 0;
            textCounter.SetText(count.ToString());
            // The customer starts one unit below the entry point and hidden. postOrderPosition
            // mirrors the entry x, so with the default (8.25, 5.75) it leaves toward (-8.25,
            // 5.75).
            transform.position = preOrderPosition + new Vector2(0f, -1f);
            ready = false;
            postOrderPosition = new Vector2(-preOrderPosition.x, preOrderPosition.y);
            avatar1.gameObject.SetActive(false);
            avatar2.gameObject.SetActive(false);
            gameObject.SetActive(false);
            cupTransform.gameObject.SetActive(true);
            cupTransform.localScale = Vector3.zero;
            fruitLevel.localScale = new Vector3(1f, 0f, 1f);
            targetGroup.localScale = Vector3.zero;
        }

        public override void gotoOrderPosition(int orderPosition, Vector2 position, int delay = 0)
        {
            base.orderPosition = orderPosition;
            gameObject.SetActive(true);
            avatar1.gameObject.SetActive(true);
            avatar1.Play(characterName + "_anim1_walking");

            Sequence sequence = DOTween.Sequence();

            sequence.SetAutoKill(true);
            if (delay > 0) {
                sequence.AppendInterval(delay * 0.001f);
            }
            // orderPosition must be a valid index into orderPositions (0 to 2 by default). The
            // walk time is a quarter second per unit from the entry point, so slot 1 at x = 0
            // takes 8.25 * 0.25 ≈ 2.06 s. The target stays one unit lower until the step up.
            sequence.Append(transform.DOMove(orderPositions[orderPosition] + new Vector2(0f, -1f), Vector2.Distance(orderPositions[orderPosition], preOrderPosition) * 0.25f));
            sequence.AppendCallback(() => {
                avatar1.gameObject.SetActive(false);
                avatar2.gameObject.SetActive(true);
                avatar2.Play(characterName + "_anim2_waiting");
                status = Status.WAITING;
            });
            // Steps up the last unit with an overshoot. The cup (after 0.3 s) and the target group
            // grow in alongside it, and ready turns true only after all of these finish.
            sequence.Append(transform.DOMove(orderPositions[orderPosition], 0.5f).SetEase(Ease.OutBack));
            sequence.Join(cupTransform.DOScale(new Vector3(0.8235294f, 0.8235294f, 0.8235294f), 0.2f).SetEase(Ease.OutBack).SetDelay(0.3f));
            sequence.Join(targetGroup.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutBack));
            sequence.AppendCallback(() => {
                ready = true;
            });
        }

        public override bool isOrdering(Item item)
        {
            // Accepts an item only after the arrival animation, only of this fruit type, and only
            // while unreserved items remain. count counts down at acceptance, not landing.
            return ready == true && fruitType == item.type && count > 0;
        }

        public override void sleep()
        {
            // Each state method returns early when already in its state, so a repeated call does
            // not restart the animation.
            if (status == Status.SLEEPING) {
                return;
            }

            avatar2.Play(characterName + "_anim2_sleeping");
            status = Status.SLEEPING;
        }

        public override void lose() {
            if (status == Status.LOSE) {
                return;
            }

            avatar2.Play(characterName + "_anim2_after_lose");
            status = Status.LOSE;
        }

        public override void shaking() {
            if (status == Status.SAD) {
                return;
            }

            avatar2.Play(characterName + "_anim2_sad");
            status = Status.SAD;
        }

        // Luon luon gui don order la hop le
        public override int makeOrder(Item item, int delay = 0)
        {
            // Reserving the item at once makes isOrdering refuse extra items while earlier ones
            // are still flying.
            count--;

            TargetManager.Instance.updateOrderingCounter(1);
            StartCoroutine(EffectManager.Instance.showFruitFly(delay, item.transform.position, (Vector2) cupTransform.position + new Vector2(0f, 0.5f), item.type));

            // The returned delay is when this fruit lands. For an input of 100 ms and a 0.65 s
            // flight it is 750.
            delay += (int)(FruitFly.getEstimateTime(item.transform.position, (Vector2)cupTransform.position + new Vector2(0f, 0.5f)) * 1000);           

            if (delayToCompleted < delay) {
                delayToCompleted = delay;
            }

            StartCoroutine(updateCount(delay));
            return delay;
        }

        private IEnumerator updateCount(int delay)
        {
            if (delay > 0) {
                yield return new WaitForSeconds(delay * 0.001f);
            }

            currentCounter--;
            lastMove = 0;

            // Once every reserved item has landed, currentCounter catches up with count and the
            // pending completion delay is cleared.
            if (currentCounter == count) {
                delayToCompleted = 0;
            }

            if (DOTween.IsTweening(fruitLevel)) {
                DOTween.Complete(fruitLevel);
            }
            // The fill level is the landed fraction. With targetCounter 5 and currentCounter 3 it
            // scales to 0.4. Finishing a running fill tween first makes the new one start from its
            // final height.
            fruitLevel.DOScaleY((float)(targetCounter - currentCounter) / targetCounter, 0.15f);

            if (currentCounter > 0 && status == Status.SLEEPING) {
                avatar2.Play(characterName + "_anim2_waiting");
                status = Status.WAITING;
            }

            // A tween still running on the cup or target group is restarted rather than stacked,
            // so quick landings do not compound the punch or shake.
            if (DOTween.IsTweening(cupTransform)) {
                DOTween.Restart(cupTransform);
            } else {
                cupTransform.DOPunchScale(new Vector3(0.15f, 0.15f, 0.15f), 0.15f, 3, 0f);
            }

            if (DOTween.IsTweening(targetGroup)) {
                DOTween.Restart(targetGroup);
            } else {
                targetGroup.DOShakeScale(0.15f, 0.35f, 3, 90f, true);
            }

            textCounter.SetText(currentCounter.ToString());

            // On the last landing the target group shrinks away 0.2 s later, and the ordering
            // counter is released only after that wait.
            if (currentCounter == 0) {
                yield return new WaitForSeconds(0.2f);
                targetGroup.DOScale(Vector3.zero, 0.15f).SetEase(Ease.OutExpo);
            }

            TargetManager.Instance.updateOrderingCounter(-1);
            yield return null;
        }

        // Neu completed, delay the despawn by delay
        public override int completeOrder()
        {
            StartCoroutine(doCompleteOrder(delayToCompleted));
            // Returns, in milliseconds, the latest pending landing time plus 2500.
            return delayToCompleted + 2500;
        }

        private IEnumerator doCompleteOrder(int delay)
        {
            // Waits for the last fruit to land plus 0.15 s before drinking and hiding the cup.
            yield return new WaitForSeconds(delay * 0.001f + 0.15f);
            status = Status.COMPLETED;
            avatar2.Play(characterName + "_anim2_drinking");
            cupTransform.gameObject.SetActive(false);

            Sequence sequence = DOTween.Sequence();

            sequence.SetAutoKill(true);
            sequence.SetDelay(2f);
            sequence.AppendCallback(() => {
                avatar2.Play(characterName + "_anim2_drinking_over");
            });
            sequence.AppendInterval(1f);
            sequence.AppendCallback(() => {
                avatar2.gameObject.SetActive(false);
                avatar1.gameObject.SetActive(true);
                avatar1.Play(characterName + "_anim1_walking");
            });
            sequence.AppendInterval(0.2f);
            // After 2 s of drinking, 1 s of the drinking-over animation and a 0.2 s pause, the
            // customer dips one unit down. It then walks to the mirrored exit at a quarter second
            // per unit and destroys itself.
            sequence.Append(transform.DOMove(orderPositions[orderPosition] + new Vector2(0f, -1f), 0.3f).SetEase(Ease.InBack));
            sequence.Append(transform.DOMove(postOrderPosition + new Vector2(0f, -1f), Vector2.Distance(orderPositions[orderPosition], postOrderPosition) * 0.25f));
            sequence.AppendCallback(() => {
                Destroy(gameObject);
            });

            yield return null;
        }
    }
}
