/*
 * Drives a boss target: it walks in, shows a health bar and a board of wanted item types, and
 * loses health as matching items fly into it. initWithCount must run first; gotoOrderPosition
 * walks it on stage. makeOrder lowers count at once and schedules updateCount for the landing, so
 * count runs ahead of currentCounter while items are in flight. completeOrder waits for the last
 * landing, then plays the defeat and removes the object.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace dortatia
{
	public class BossTarget : Targeter
	{
        public string characterName = "Character2";
        public Animator avatar1;
        public List<SpriteRenderer> spriteList = new List<SpriteRenderer>();

        public Transform healthBar;
		public Transform orderBoard;
		public Slider health;
		public TextMeshProUGUI healthText;
		public Vector2 healthBarPos;
		public Vector2 orderBoardPos;


		public Vector2 preOrderPosition = new Vector2 (10, 5.75f);
		
        private List<Item.Type> itemsList = new List<Item.Type>();

		private int targetCounter;
		private int currentCounter;
		private int delayToCompleted = 0;
        public RectTransform canvas;

        // Use this for initialization
        void Start ()
		{
			
		}

        void Awake()
        {
            // The canvas is 1920 high and its width follows the screen aspect, capped at 1440: a
            // 1080x1920 screen gives 1080, and a 1920x1080 screen gives 1440.
            float width = Mathf.Min(1440f, 1920f * Screen.width / Screen.height);
            canvas.sizeDelta = new Vector2(width, 1920);   
            transform.position = new Vector2(0, 5.75f);
            // Rest positions that the bars slide back to; later slide-outs are offset from these.
            healthBarPos = healthBar.position;
            orderBoardPos = orderBoard.position;
		}

		// Update is called once per frame
		void Update ()
		{
			
		}

		public void initWithCount (int count, List<Item.Type> bullets)
		{
			currentCounter = targetCounter = this.count = count;
			delayToCompleted = 0;

			itemsList = bullets;

            for (int i = 0; i < itemsList.Count; i++)
            {
                // spriteList needs at least as many entries as bullets; any slots left over are
                // cleared.
                spriteList[i].sprite = Configuration.Instance.itemSpriteNormal[(int)itemsList[i]];
            }
            for (int i = itemsList.Count; i < spriteList.Count; i++)
            {
                spriteList[i].sprite = null;
            }
            transform.position = preOrderPosition;
            gameObject.SetActive(false);
            healthBar.gameObject.SetActive(false);
            orderBoard.gameObject.SetActive(false);
        }

		public override void gotoOrderPosition (int orderPosition, Vector2 position, int delay = 0)
		{
			this.orderPosition = orderPosition;
			gameObject.SetActive (true);
			avatar1.Play (characterName+"_anim_walking");
			Sequence sequence = DOTween.Sequence ();
			sequence.SetAutoKill (true);
			if (delay > 0) {
				sequence.AppendInterval (delay * 0.001f);
			}
			// Walks to the fixed point (0, 5.75) over 2 s, after the optional delay given in
			// milliseconds.
			sequence.Append (transform.DOMove (new Vector2 (0, 5.75f), 2f));
			sequence.AppendCallback (delegate () {
				avatar1.Play (characterName+"_anim_waiting");
                // The bars jump aside while hidden, then after 0.1 s slide back together, since
                // Join runs the second move alongside the first.
                healthBar.position = healthBarPos + new Vector2(-10, 0);
				orderBoard.position = orderBoardPos + new Vector2(5,0);
				healthText.SetText ("100%");
				health.value = 1;
				healthBar.gameObject.SetActive (true);
				orderBoard.gameObject.SetActive (true);
			});
			sequence.AppendInterval (0.1f);
            sequence.Append (healthBar.DOMove (healthBarPos, 0.35f).SetEase(Ease.OutBack));
           	sequence.Join (orderBoard.DOMove (orderBoardPos, 0.35f).SetEase(Ease.OutBack));
        }

		public override bool isOrdering (Item item)
		{
            for (int i = 0; i < itemsList.Count; i++)
            {
                if (item.getType() == itemsList[i])
                {
                    return true;
                }
            }
            return false;
		}

		public override int makeOrder (Item item, int delay = 0)
		{
			count--;
			TargetManager.Instance.updateOrderingCounter (1);
			Vector2 position = (Vector2)transform.position + Random.insideUnitCircle * 2f;
			if (item.isFruit ()) {
				StartCoroutine (EffectManager.Instance.showFruitFly (delay, item.transform.position, position, item.type));
                // Adds the flight time in milliseconds: a delay of 100 with a 0.4 s flight returns
                // 500. delayToCompleted keeps the latest landing.
                delay += (int) (FruitFly.getEstimateTime(item.transform.position, position) * 1000f);
            } else {
				StartCoroutine (EffectManager.Instance.showItemFly (delay, item.transform.position, position, item.type));
                delay += (int)(ItemFly.getEstimateTime(item.transform.position, position) * 1000f);
            }
			if (delayToCompleted < delay) {
				delayToCompleted = delay;
			}
			StartCoroutine (updateCount (delay));
			return delay;
		}

		public override int completeOrder ()
		{
			StartCoroutine (doCompleteOrder (delayToCompleted));
			// Callers get delayToCompleted plus 1500 ms. The coroutine waits that delay plus 0.15
			// s, takes 0.35 s to hide the bars, then waits 2 s more before destroying the object.
			return delayToCompleted + 1500;
		}

		IEnumerator doCompleteOrder (int delay)
		{
			yield return new WaitForSeconds (delay * 0.001f + 0.15f);
			status = Status.COMPLETED;
			avatar1.Play (characterName+"_anim_lose");
			transform.DOMove (Vector2.zero, 3f);
			healthBar.DOMove (healthBarPos + new Vector2 (-10, 0), 0.35f).SetEase(Ease.InExpo);
			orderBoard.DOMove (orderBoardPos + new Vector2 (5, 0), 0.35f).SetEase (Ease.InExpo);
			yield return new WaitForSeconds (0.35f);
			healthBar.gameObject.SetActive (false);
			orderBoard.gameObject.SetActive (false);
			yield return new WaitForSeconds (2f);
			
			Destroy (gameObject);
		}

		IEnumerator updateCount (int delay)
		{
			if (delay > 0) {
				yield return new WaitForSeconds (delay * 0.001f);
			}
			currentCounter--;
			lastMove = 0;
			// Once currentCounter catches up with count, every flight has landed, so the pending
			// completion delay is reset.
			if (currentCounter == count) {
				delayToCompleted = 0;
			}
			if (Board.Instance.comboCounter >= 5) {
				avatar1.Play (characterName+"_anim_shocking");
			} else {
				avatar1.Play (characterName+"_anim_eating");
			}
			// Health uses count, which already subtracts items in flight: 15 of 20 gives 0.75 and
			// "75%". Floor rounds down, so 2 of 3 shows 66%.
			avatar1.SetFloat ("health", (float)count / targetCounter);
            // Kills a running health tween so the new one starts from the current value instead of
            // competing with it.
            if (DOTween.IsTweening(health))
            {
                DOTween.Kill(health);
            }
			health.DOValue ((float)count / targetCounter, 0.25f);
			healthText.SetText ("" + Mathf.Floor (((float)count / targetCounter) * 100) + "%");
			// Balances the +1 made in makeOrder.
			TargetManager.Instance.updateOrderingCounter (-1);
			yield return null;
		}
	}
}
