/*
 * Drives a customer that orders biscuit items: it walks in to an order slot and takes biscuits
 * until its counter reaches zero. It then drinks, walks off and destroys itself. initWithCount
 * must run first to reset counters and hide and zero-scale the visuals; gotoOrderPosition then
 * animates the arrival and sets ready. makeOrder lowers the inherited count at once, while
 * updateCount lowers currentCounter only when each item's flight lands. completeOrder waits for
 * the latest landing, recorded in delayToCompleted, before the leaving sequence; delays passed
 * between these methods are in milliseconds.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace dortatia
{
	public class BiscuitTarget : Targeter
	{
		public TextMeshPro textCounter;
		public Animator avatar1;
		public Animator avatar2;
		public string characterName = "Character2";
		/// <summary>
		/// Entry point; its x mirrored gives the exit point, so (8.25, 5.75) leaves toward (-8.25,
		/// 5.75).
		/// </summary>
		public Vector2 preOrderPosition = new Vector2 (8.25f, 5.75f);
		public List<Vector2> orderPositions = new List<Vector2> () {new Vector2(-3f,5.75f), new Vector2(0f,5.75f), new Vector2(3f,5.75f) };
		public Transform cupTransform;
		public Transform fruitLevel;
		public Transform targetGroup;

		private bool ready = false;
		private Vector2 postOrderPosition;

		private int targetCounter;
		private int currentCounter;
		/// <summary>
		/// Milliseconds from the latest makeOrder call until its item lands; completeOrder waits
		/// this long.
		/// </summary>
		private int delayToCompleted;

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
			this.count = targetCounter = currentCounter = count;
			delayToCompleted = 0;
			textCounter.SetText (count.ToString ());

			// Customers walk one unit below their slot and rise into it on arrival; the same
			// offset is used when leaving.
			transform.position = preOrderPosition + new Vector2 (0f, -1f);
			ready = false;
			postOrderPosition = new Vector2 (-preOrderPosition.x, preOrderPosition.y);

			avatar1.gameObject.SetActive (false);
			avatar2.gameObject.SetActive (false);
			gameObject.SetActive (false);

			// Visuals start at scale zero so gotoOrderPosition can pop them in.
			cupTransform.gameObject.SetActive (true);
			cupTransform.localScale = Vector3.zero;

			fruitLevel.localScale = Vector3.zero;
			targetGroup.localScale = Vector3.zero;		
		}

		override public void gotoOrderPosition (int orderPosition, Vector2 position, int delay = 0)
		{
			this.orderPosition = orderPosition;

			gameObject.SetActive (true);		
			avatar1.gameObject.SetActive (true);
			avatar1.Play (characterName + "_anim1_walking");

			Sequence sequence = DOTween.Sequence ();
			sequence.SetAutoKill (true);
			if (delay > 0) {
				sequence.AppendInterval (delay * 0.001f);
			}
			// Walk time is 0.25 s per unit of distance from the entry point: slot 0 at (-3, 5.75)
			// is 11.25 units away, a 2.8125 s walk.
			sequence.Append (transform.DOMove (orderPositions [orderPosition] + new Vector2 (0f, -1f), Vector2.Distance (orderPositions [orderPosition], preOrderPosition) * 0.25f));
			sequence.AppendCallback (delegate () {
				avatar1.gameObject.SetActive (false);
				avatar2.gameObject.SetActive (true);
				avatar2.Play (characterName + "_anim2_waiting");
                status = Status.WAITING;
			});
			sequence.Append (transform.DOMove (orderPositions [orderPosition], 0.5f).SetEase (Ease.OutBack));
			sequence.Join (cupTransform.DOScale (0.85f, 0.2f).SetEase (Ease.OutBack).SetDelay (0.3f));
			sequence.Join (targetGroup.DOScale (Vector3.one, 0.2f).SetEase (Ease.OutBack));
			// Items are refused until the whole arrival sequence has finished, because isOrdering
			// checks ready.
			sequence.AppendCallback (delegate () {
				ready = true;
			});
		}

		override public bool isOrdering (Item item)
		{
			// Only types inside the BISCUIT1..BISCUIT4 enum range match, and only while count,
			// which makeOrder lowers immediately, is still positive.
			return ready && Item.Type.BISCUIT1 <= item.type && item.type <= Item.Type.BISCUIT4 && count > 0;
		}

		override public void sleep ()
		{
		    // Each state guard keeps a repeated call from restarting the same animation.
		    if (status == Status.SLEEPING) {
				return;
			}
			avatar2.Play (characterName + "_anim2_sleeping");
			status = Status.SLEEPING;
		}

		override public void lose ()
		{
		    if (status == Status.LOSE) {
				return;
			}
			avatar2.Play (characterName + "_anim2_after_lose");
			status = Status.LOSE;
		}

		override public void shaking ()
		{
			if (status == Status.SAD) {
				return;
			}
			avatar2.Play (characterName + "_anim2_sad");
			status = Status.SAD;
		}

		override public int makeOrder (Item item, int delay = 0)
		{
			// Lowering count here reserves the demand so no more items are accepted than needed;
			// the displayed counter waits for the flight to land.
			--count;
			StartCoroutine(EffectManager.Instance.showItemFly (delay, item.transform.position, (Vector2)cupTransform.position + new Vector2(0f, 0.5f), item.type));
			// The flight's estimated duration in seconds is added to the incoming delay as
			// milliseconds, and the returned total tells the caller when this item arrives.
			delay += (int)(ItemFly.getEstimateTime (item.transform.position, (Vector2)cupTransform.position + new Vector2(0f, 0.5f)) * 1000f);
			if (delayToCompleted < delay) {
				delayToCompleted = delay;
			}
			StartCoroutine(updateCount (delay));
			return delay;
		}

		IEnumerator updateCount (int delay)
		{
			if (delay > 0) {
				yield return new WaitForSeconds (delay * 0.001f);
			}
			--currentCounter;
			lastMove = 0;
		    // Equality means every item sent so far has landed, so no completion wait is pending.
		    if (currentCounter == count)
		    {
		        delayToCompleted = 0;
		    }
		    if (DOTween.IsTweening (fruitLevel))
		    {
		        fruitLevel.DOComplete ();
		    }
			// Fill grows from half size to full: with 4 wanted and 3 still open, scale is 0.25 *
			// 0.5 + 0.5 = 0.625.
			fruitLevel.DOScale (((float)(targetCounter - currentCounter)/targetCounter) * 0.5f + 0.5f, 0.15f);
			if (currentCounter > 0 && status == Status.SLEEPING) {
				avatar2.Play (characterName + "_anim2_waiting");
                status = Status.WAITING;
			}
			// If a tween is already running on the transform it is restarted instead of stacking a
			// second one.
			if (DOTween.IsTweening (cupTransform)) {
				cupTransform.DORestart ();
			} else {
				cupTransform.DOPunchScale (new Vector3 (0.15f, 0.15f,0.15f), 0.15f, 3, 0f);
			}
			if (DOTween.IsTweening (targetGroup)) {
				targetGroup.DORestart ();
			} else {
				targetGroup.DOShakeScale (0.15f, 0.35f, 3);
			}

			textCounter.SetText (currentCounter.ToString ());
			if (currentCounter == 0) {
				yield return new WaitForSeconds (0.2f);
				targetGroup.DOScale (Vector3.zero, 0.15f).SetEase (Ease.OutExpo);
			}

			yield return null;
		}

		override public int completeOrder ()
		{
		    StartCoroutine(doCompleteOrder (delayToCompleted));
			// The extra 2500 ms covers the 0.15 s wait, the 2 s delay and part of the 1 s interval;
			// the walk-off starts about 3350 ms after the pending flights.
			return delayToCompleted + 2500;
		}

		IEnumerator doCompleteOrder (int delay)
		{
			// Waits for the last flight to land plus a short margin before the drinking animation
			// starts.
			yield return new WaitForSeconds (delay * 0.001f + 0.15f);
			status = Status.COMPLETED;
			avatar2.Play (characterName + "_anim2_drinking");
			cupTransform.gameObject.SetActive (false);

			Sequence sequence = DOTween.Sequence ();
			sequence.SetAutoKill (true);
			sequence.SetDelay (2f);
			sequence.AppendCallback (delegate () {
				avatar2.Play (characterName + "_anim2_drinking_over");
			});
			sequence.AppendInterval (1f);
			sequence.AppendCallback (delegate () {
				avatar2.gameObject.SetActive (false);
				avatar1.gameObject.SetActive (true);
				avatar1.Play (characterName + "_anim1_walking");
			});
			sequence.AppendInterval (0.2f);
			sequence.Append (transform.DOMove (orderPositions [orderPosition] + new Vector2 (0f, -1f), 0.3f).SetEase (Ease.InBack));
			// Walks from one unit below the slot to below the exit point at 0.25 s per unit, then
			// destroys the object, which ends this target.
			sequence.Append (transform.DOMove (postOrderPosition + new Vector2 (0f, -1f), Vector2.Distance (orderPositions [orderPosition], postOrderPosition) * 0.25f));
			sequence.AppendCallback (delegate () {
				Destroy (gameObject);
			});
			yield return null;
		}
	}
}
