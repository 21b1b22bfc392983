/*
 * Controls a pooled character that appears after a delay and later walks away. initWithDelay hides
 * both avatars, records an ordering number and the time it becomes available, and starts the
 * appear animation; goAway plays a happy state, swaps to the walking avatar, moves to a point and
 * despawns to PoolBoss.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace dortatia
{
    public class SmallHidden : MonoBehaviour
    {
        public string characterName = "Character11";
        public Animator avatar1;
        public Animator avatar2;

        private float timeToAvailable;
        private int orderingNumber;

        void Start()
        {
        }

        void Update()
        {
        }

        public void initWithDelay(int orderingNumber, int delay = 0)
        {
            avatar1.gameObject.SetActive(false);
            avatar2.gameObject.SetActive(false);

            // Available one second after the appearance begins, in Time.time seconds; delay itself
            // is in milliseconds.
            timeToAvailable = Time.time + delay * 0.001F + 1;
            this.orderingNumber = orderingNumber;
            StartCoroutine(appear(delay));
        }

        public float getAvaiableTime()
        {
            return timeToAvailable;
        }

        public int getOrderingNumber()
        {
            return orderingNumber;
        }

        public IEnumerator appear(int delay = 0)
        {
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay * 0.001F);
            }

            avatar2.gameObject.SetActive(true);
            avatar2.Play(characterName + "_anim2_appear");
            yield return null;
        }

        /// <summary>
        /// Must run as a coroutine. Walk time is 0.2 s per unit, e.g. 10 units takes 2 s, and the
        /// despawn waits for the walk to end.
        /// </summary>
        public IEnumerator goAway(Vector2 position)
        {
            avatar2.Play(characterName + "_anim2_happy");
            yield return new WaitForSeconds(0.5F);
            avatar2.gameObject.SetActive(false);
            avatar1.gameObject.SetActive(true);
            avatar1.Play(characterName + "_anim1_walking");
            float duration = Vector2.Distance(transform.position, position) * 0.2F;
            transform.DOMove(position, duration);
            yield return new WaitForSeconds(duration);
            DarkTonic.PoolBoss.PoolBoss.Despawn(transform);
        }
    }
}
