/*
 * Drives a chocolate counter target: it rises into view, then counts down as crushed chocolate
 * tiles send pieces to its basket. initWithCount sets the count and hides the object, basket and
 * counter group; gotoOrderPosition brings them in. makeOrder lowers count at once and starts
 * updateCount, which plays the animation, basket punch and text after the flight time. sleep, lose
 * and shaking switch the avatar animation only when the status changes.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using TMPro;

namespace dortatia
{
	public class ChocolateTarget : Targeter
	{
		public TextMeshPro textCounter;
		public Animator avatar1;
        public string characterName = "Character1_9";
        public Transform basket;
		public Transform targetGroup;

		private int currentCounter;
		private int delayToCompleted = 0;

	
		// Use this for initialization
		void Start ()
		{
		}
	
		// Update is called once per frame
		void Update ()
		{
		}

		public void initWithCount (int count)
		{
			delayToCompleted = 0;
			currentCounter = this.count = count;
			textCounter.SetText (count.ToString ());
			gameObject.SetActive (false);
			// Scaled to zero so gotoOrderPosition can pop them in.
			basket.localScale = Vector3.zero;
			targetGroup.localScale = Vector3.zero;
		}

		public override void gotoOrderPosition (int orderPosition, Vector2 position, int delay = 0)
		{
			this.orderPosition = orderPosition;
			gameObject.SetActive (true);
            avatar1.Play (characterName + "_anim_waiting");
			status = Status.WAITING;

			Vector2 standPosition = new Vector2 (0, 5.75f);
			// Starts 3.5 units below the stand point and, after 1 s, rises to it over 0.5 s; the
			// basket and counter group then pop in one after the other.
			transform.position = standPosition + new Vector2(0,-3.5f);
			Sequence sequence = DOTween.Sequence ();
			sequence.SetAutoKill (true);
			sequence.Append (transform.DOMove (standPosition, 0.5f).SetEase (Ease.OutBack).SetDelay(1f));
			sequence.AppendCallback (delegate () {
			});
			sequence.Append (basket.DOScale (Vector3.one, 0.2f).SetEase(Ease.OutBack));
			sequence.Append (targetGroup.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutBack));
		}

		public void makeOrder (Vector2 position)
		{
			count--;
			TargetManager.Instance.updateOrderingCounter (1);
			Vector2 start = basket.position + new Vector3(0,1);
			// The piece flies from the given board position to one unit above the basket; its
			// flight time in seconds becomes updateCount's wait.
			StartCoroutine (EffectManager.Instance.showItemFly (0, position, start, Item.Type.NONE));
			StartCoroutine (updateCount (ItemFly.getEstimateTime (position, start)));
		}

		public IEnumerator updateCount (float delay)
		{
			// The counter drops before the wait, so only the animation, punch and text wait for
			// the landing.
			currentCounter--;
			lastMove = 0;
			if (currentCounter == count) {
				delayToCompleted = 0;
			}
			if (delay > 0) {
				yield return new WaitForSeconds (delay);
			}
			if (currentCounter > 0) {
				avatar1.Play (characterName+"_anim_happy");
				status = Status.WAITING;
			}
            // Restarts a running punch instead of stacking a second one on the basket.
            if (DOTween.IsTweening(basket))
            {
                DOTween.Restart(basket);
            }
            else
            {
                basket.DOPunchScale(new Vector3(0.15f, 0.15f, 0.15f), 0.15f, 3, 0f);
            }
            textCounter.SetText (currentCounter.ToString ());
			// At zero the counter group shrinks away 0.2 s after the last piece lands.
			if (currentCounter == 0) {
				yield return new WaitForSeconds (0.2f);
				targetGroup.DOScale (Vector3.zero, 0.15f).SetEase(Ease.OutExpo);
			}
			TargetManager.Instance.updateOrderingCounter (-1);
			yield return null;
		}

		public override bool isOrdering (Tile tile)
		{
			return tile.isCrushChocolate ();
		}

		public override int completeOrder ()
		{
			StartCoroutine (doCompleteOrder (delayToCompleted));
			return delayToCompleted + 1500;
		}

		IEnumerator doCompleteOrder (int delay)
		{
			yield return new WaitForSeconds (delay * 0.001f + 0.15f);
			status = Status.COMPLETED;
            avatar1.Play(characterName + "_anim_win");
            yield return null;
		}

		public override void sleep ()
		{
			// The status guard stops the animation restarting when the same state is asked for
			// again.
			if (status == Status.SLEEPING) {
				return;
			}
            avatar1.Play(characterName + "_anim_waiting_so_long");
            status = Status.SLEEPING;
		}

		public override void lose ()
		{
			if (status == Status.LOSE) {
				return;
			}
            avatar1.Play(characterName + "_anim_lose");
            status = Status.LOSE;
		}

		public override void shaking ()
		{
			if (status == Status.SAD) {
				return;
			}
            avatar1.Play(characterName + "_anim_shaking");
            status = Status.SAD;
		}
	}
}
