/*
 * Drives a customer target that fills a cup with a set count of honey pieces. initWithCount stores
 * the count and hides the avatar, then gotoOrderPosition walks it in and pops up the cup and
 * counter. Each makeOrder lowers count at once and sends a bee effect to the cup. updateCount
 * lowers currentCounter when that flight should land and updates the fill, the text and the idle
 * animation. completeOrder waits for the longest pending flight, then plays the drink-and-leave
 * sequence and destroys the object.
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
    public class HoneyTarget : Targeter
    {
        public TextMeshPro textCounter;
        public Animator avatar1;          // go to position and back
        public Animator avatar2;          // appear and scan
        public string characterName = "Character2";


        /// <summary>
        /// Walk-in start; mirrored across x it gives the exit point postOrderPosition.
        /// </summary>
        public Vector2 preOrderPosition = new Vector2(8.25f, 5.75f);
        public List<Vector2> orderPositions = new List<Vector2> { new Vector2(-3f, 5.75f), new Vector2(0f, 5.75f), new Vector2(3f, 5.75f) };
        public Transform cupTransform;
        public Transform fruitLevel;
        public Transform targetGroup;
        private bool ready;
        private Vector2 postOrderPosition;
        /// <summary>
        /// Starting count, used as the denominator of the cup fill.
        /// </summary>
        private int targetCounter;
        /// <summary>
        /// Pieces that have landed are subtracted here, so it trails count while bees are in the
        /// air.
        /// </summary>
        private int currentCounter;
        /// <summary>
        /// Longest pending flight time in milliseconds; completeOrder waits this long.
        /// </summary>
        private int delayToCompleted;
        void Start()
        {
            
        }

        void Update()
        {
            
        }

        public override bool isOrdering(Tile tile)
        {
            // Only tiles that report crushed honey count toward this target.
            return tile.isCrushHoney();
        }

        public void initWithCount(int count)
        {
            this.count = targetCounter = currentCounter = count;
            delayToCompleted = 0;

            textCounter.SetText(count.ToString());
            // Half a unit below the walk-in point; the offset stays during the walk and is removed
            // when the avatar rises into place.
            transform.position = preOrderPosition + new Vector2(0, -0.5f);
            ready = false;
            postOrderPosition = new Vector2(-preOrderPosition.x, preOrderPosition.y);

            avatar1.gameObject.SetActive(false);
            avatar2.gameObject.SetActive(false);
            gameObject.SetActive(false);

            cupTransform.gameObject.SetActive(true);
            // Cup, fill and counter start collapsed; gotoOrderPosition and updateCount scale them
            // up.
            cupTransform.localScale = Vector3.zero;
            fruitLevel.localScale = Vector3.zero;
            targetGroup.localScale = Vector3.zero;
        }


        // go to position, active ordering
        public override void gotoOrderPosition (int orderPosition, Vector2 position, int delay = 0)
        {
            this.orderPosition = orderPosition;
            gameObject.SetActive(true);

            avatar1.gameObject.SetActive(true);
            avatar1.Play(characterName + "_anim1_walking");


            Sequence sequence = DOTween.Sequence();
            sequence.SetAutoKill(true);
            if ( delay > 0 ) {
                // delay is in milliseconds.
                sequence.AppendInterval(delay * 0.001f);
            }
            // Walk time is 0.25 s per unit: index 2 at (3, 5.75) is 5.25 units from (8.25, 5.75),
            // which takes about 1.31 s.
            sequence.Append(transform.DOMove(orderPositions[orderPosition] + new Vector2(0, -0.5f), Vector2.Distance(orderPositions[orderPosition], preOrderPosition) * 0.25f));
            sequence.AppendCallback(() => {
                avatar1.gameObject.SetActive(false);
                avatar2.gameObject.SetActive(true);
                avatar2.Play (characterName + "_anim2_waiting");
                status = Status.WAITING;
            });
            // Rises the last half unit into place while the two joined scales run alongside, the
            // cup starting 0.3 s in.
            sequence.Append(transform.DOMove(orderPositions[orderPosition], 0.5f).SetEase(Ease.OutBack));

            sequence.Join(cupTransform.DOScale (new Vector3(0.8235294f, 0.8235294f, 0.8235294f), 0.2f).SetEase (Ease.OutBack).SetDelay (0.3f));
            sequence.Join(targetGroup.DOScale(Vector3.one, 0.2f).SetEase (Ease.OutBack));
            sequence.AppendCallback(() => {
                ready = true;
            });
        }




        // animator
        public override void sleep () {
            // Each state handler skips when already in its state, so the animation is not
            // restarted.
            if ( status == Status.SLEEPING ) {
                return;
            }
            avatar2.Play (characterName + "_anim2_sleeping");
            status = Status.SLEEPING;
        }

        public override void lose () {
            if ( status == Status.LOSE ) {
                return;
            }
            avatar2.Play (characterName + "_anim2_after_lose");
            status = Status.LOSE;
        }


        public override void shaking () {
            if ( status == Status.SAD ) {
                return;
            }
            avatar2.Play (characterName + "_anim2_sad");
            status = Status.SAD;
        }




        // make order -> return delay
        public int makeOrder (Vector2 position) {
            // count drops at once so game logic sees the order, while the visible counter waits
            // for the flight in updateCount.
            count--;

            TargetManager.Instance.updateOrderingCounter(1);

            StartCoroutine(EffectManager.Instance.showFruitFly(0, position, cupTransform.position + new Vector3(0, 0.5f, 0), Item.Type.BEE));
            // Estimated flight time in milliseconds to the point half a unit above the cup.
            int delay = (int) (FruitFly.getEstimateTime(position, cupTransform.position + new Vector3(0, 0.5f, 0)) * 1000);
            // Keeps the longest pending flight so that completion waits for the last bee.
            if ( delayToCompleted < delay ) {
                delayToCompleted = delay;
            }

            StartCoroutine(updateCount(delay));

            return delay;
        }

        /// <summary>
        /// Runs once the flight should have landed. With targetCounter 10 and currentCounter 6
        /// after the decrement, the fill height is 0.4 and the width is 0.4 * 0.35 + 0.65 = 0.79.
        /// </summary>
        private IEnumerator updateCount(int delay) {
            if (delay > 0) {
                yield return new WaitForSeconds(delay * 0.001f);
            }

            currentCounter--;
            lastMove = 0;
            // All flights have landed, so completion no longer needs to wait.
            if (currentCounter == count) {
                delayToCompleted = 0;
            }

            // update level
            if (DOTween.IsTweening(fruitLevel)) {
                DOTween.Complete(fruitLevel);
            }
            fruitLevel.DOScaleY((targetCounter - currentCounter) / (float)targetCounter, 0.15f);
            fruitLevel.DOScaleX((targetCounter - currentCounter) / (float)targetCounter * 0.35f + 0.65f, 0.15f);

            // A new piece wakes a sleeping customer while pieces remain.
            if (currentCounter > 0 && status == Status.SLEEPING) {
                avatar2.Play(characterName + "_anim2_waiting");
                status = Status.WAITING;
            }

            // animate cup and number text
            if (DOTween.IsTweening(cupTransform)) {
                DOTween.Restart(cupTransform);
            } else {
                cupTransform.DOPunchScale(new Vector3(0.15f, 0.15f, 0.15f), 0.15f, 3, 0);
            }

            if (DOTween.IsTweening(targetGroup)) {
                DOTween.Restart(targetGroup);
            } else {
                targetGroup.DOShakeScale(0.15f, 0.35f, 3, 90, true);
            }

            // set number text
            textCounter.SetText(currentCounter.ToString());
            if (currentCounter == 0) {
                yield return new WaitForSeconds(0.2f);
                targetGroup.DOScale(Vector3.zero, 0.15f).SetEase(Ease.OutExpo);
            }
            // Balances the increment made in makeOrder.
            TargetManager.Instance.updateOrderingCounter(-1);
            yield return null;
        }


        // move away and destroy
        public override int completeOrder () {
            // The caller gets the longest pending flight plus 2500 ms.
            StartCoroutine (doCompleteOrder (delayToCompleted));
            return delayToCompleted + 2500;
        }

        private IEnumerator doCompleteOrder(int delay) {
            // Waits for the last bee to land, plus 0.15 s.
            yield return new WaitForSeconds(delay * 0.001f + 0.15f);
            
            status = Status.COMPLETED;
            avatar2.Play(characterName + "_anim2_drinking");

            // Hides the cup while the drinking animation plays.
            cupTransform.gameObject.SetActive(false);

            var sequence = DOTween.Sequence();
            sequence.SetAutoKill(true);

            // delay after drinking
            sequence.SetDelay(2);

            // play finish
            sequence.AppendCallback(() => {
                avatar2.Play(characterName + "_anim2_drinking_over");
            });
            sequence.AppendInterval(1);

            sequence.AppendCallback(() => {
                avatar2.gameObject.SetActive(false);
                avatar1.gameObject.SetActive(true);
                avatar1.Play(characterName + "_anim1_walking");
            });
            sequence.AppendInterval(0.2f);

            // Steps down to walking height, then walks to the exit at 0.25 s per unit before the
            // object is destroyed.
            sequence.Append(transform.DOMove(orderPositions[orderPosition] + new Vector2(0, -0.5f), 0.3f).SetEase(Ease.InBack));
            sequence.Append(transform.DOMove(postOrderPosition + new Vector2(0, -0.5f), Vector2.Distance(orderPositions[orderPosition], postOrderPosition) * 0.25f));
            sequence.AppendCallback(() => {
                Destroy(gameObject);
            });
            yield return null;
        }



    }
}
