/*
 * Keeps the level's goals in two queues: targets given to addTarget wait hidden, and
 * processTargets moves them from the front of the waiting list into up to maxNumberPos visible
 * order slots tracked by markPosition. Board events reach ordering targets through doItemTarget
 * and the tile methods; when a target completes, removeTarget frees its slot and calls
 * processTargets to fill the gap. A non-multiple target is promoted only onto an empty order list
 * and locks further promotion until removed. When both lists are empty and the board is not
 * locked, processTargets starts the board's fillItems2 coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace dortatia
{
	public class TargetManager : MonoBehaviour
	{
		public static TargetManager Instance = null;
		public GameObject orderLeftGroup;
		public TextMeshProUGUI orderLeftText;
		public Vector2[] orderPosition;

		private bool[] markPosition;
		private List<Targeter> orderingList = new List<Targeter>();
		private List<Targeter> waitingList = new List<Targeter>();
		/// <summary>
		/// True while a non-multiple target holds an order slot; processTargets promotes nothing
		/// while it is set.
		/// </summary>
		private bool lockSubPosition;
		private const int NOT_TARGET = -1;

		// quantity
		private int orderingCounter;

		private int maxNumberPos = 3;	// number of critters show up in the game

		/// <summary>
		/// The first instance to wake becomes Instance; any later one destroys its own GameObject.
		/// </summary>
		void Awake()
		{
			//remove this if do not need singleton
			if (Instance == null)
				Instance = this;
			else if (Instance != null)
				Destroy(gameObject);
		}

		// Use this for initialization
		void Start()
		{
			// markPosition must be allocated before clear() writes into it.
			markPosition = new bool[maxNumberPos];
			orderingCounter = 0;
			clear();
		}

		// Update is called once per frame
		void Update()
		{

		}

		public bool isCompleted()
		{
			return orderingList.Count + waitingList.Count == 0;
		}

		public void clear()
		{
			for (int i = 0; i < maxNumberPos; ++i)
				markPosition[i] = false;
			lockSubPosition = false;
			orderingCounter = 0;
		}

		public void addTarget(Targeter target)
		{
			target.transform.SetParent(transform);
			target.gameObject.SetActive(false);
			waitingList.Add(target);
		}

		public void removeTarget(Targeter target)
		{
			orderingList.Remove(target);
			if (!target.isMultiple()) lockSubPosition = false;
			markPosition[target.orderPosition] = false;
			// The value returned by completeOrder becomes the starting delay for promoting the
			// next targets.
			int delay = target.completeOrder();
			processTargets(Board.Instance.getMove(), delay);
		}

		public void updateOrderingCounter(int counterNumber)
		{
			orderingCounter += counterNumber;
		}

		/// <summary>
		/// Searches ordering targets first, then waiting ones; returns null when no target has that
		/// type.
		/// </summary>
		public Targeter getTarget(Targeter.Type targetType)
		{
			Targeter ret = null;
			
			// search in ordering list
			int i = 0;
			for (; i < orderingList.Count && orderingList[i].targetType != targetType; i++)
			{
			}
			if (i < orderingList.Count)
				ret = orderingList[i];
			else // search in waiting list
			{
				i = 0;
				for (; i < waitingList.Count && waitingList[i].targetType != targetType; i++)
				{
				}
				if (i < waitingList.Count)
					ret = waitingList[i];
			}
			return ret;
		}
		

		/// <summary>
		/// Only the first ordering target that wants the item is served; returns delay plus
		/// makeOrder's result, or -1 when no ordering target wants it.
		/// </summary>
		public int doItemTarget(Item item, int delay = 0)
		{
			int order = -1;
			// search in ordering list
			int i = 0;
			for (; i < orderingList.Count && !orderingList[i].isOrdering(item); i++)
			{
				
			} 
			if (i < orderingList.Count)
			{
				order = delay + orderingList[i].makeOrder(item, delay);
				if (orderingList[i].isCompleted())
					removeTarget(orderingList[i]);
			}

			return order;
		}//doItemTarget

		#region doTarget tiles
		public int doHiddenTarget(int hiddenId)
		{
			// Only the first order slot is checked, so progress counts only while a HIDDEN target
			// leads orderingList; NOT_TARGET is returned either way.
			if (orderingList.Count == 0 || orderingList[0].targetType != Targeter.Type.HIDDEN)
				return NOT_TARGET;
			HiddenTarget hiddenTarget = (HiddenTarget) orderingList[0];
			hiddenTarget.makeOrder(hiddenId);
			if (hiddenTarget.isCompleted())
			{
				removeTarget(hiddenTarget);
			}
			return NOT_TARGET;
		}

		public int doChocolateTarget(Vector2 position)
		{
			if (orderingList.Count == 0 || orderingList[0].targetType != Targeter.Type.CHOCOLATE)
				return NOT_TARGET;
			ChocolateTarget chocolateTarget = (ChocolateTarget) orderingList[0];
			chocolateTarget.makeOrder(position);
			if (chocolateTarget.isCompleted())
			{
				removeTarget(chocolateTarget);
			}
			return NOT_TARGET;
		}

		public int doHoneyTarget(Vector2 position)
		{
			int i = 0;
			for (; i < orderingList.Count && orderingList[i].targetType != Targeter.Type.HONEY; i++)
			{
			}
			if (i < orderingList.Count)
			{
				HoneyTarget target = (HoneyTarget) orderingList[i];
				target.makeOrder(position);
				if (target.isCompleted())
				{
					removeTarget(target);
				}
			}
			return NOT_TARGET;
		}

		public int doBiscuitTarget(Vector2 position)
		{
			return NOT_TARGET;
		}

		public int doMilkTarget(Vector2 position)
		{
			int i = 0;
			for (; i < orderingList.Count && orderingList[i].targetType != Targeter.Type.MILK; i++)
			{
			}
			if (i < orderingList.Count)
			{
				MilkTarget target = (MilkTarget) orderingList[i];
				target.makeOrder(position);
				if (target.isCompleted())
				{
					removeTarget(target);
				}
			}
			return NOT_TARGET;
		}
		#endregion

		public void processTargets(int moveLeft, int delay = 0)
		{
			bool keepAdding = true;
			while (keepAdding)
			{
				if (!lockSubPosition && orderingList.Count < maxNumberPos && waitingList.Count > 0)
				{
					Targeter target = waitingList[0];
					// The head of the waiting list is never skipped: a non-multiple head waits
					// until orderingList is empty, and every target behind it waits too.
					if (orderingList.Count == 0 || target.isMultiple())
					{
						waitingList.RemoveAt(0);

						orderingList.Add(target);
						int i = getFreeOrderNumber();

						target.gotoOrderPosition(i, orderPosition[i], delay);

						markPosition[i] = true;

						if (!target.isMultiple())
						{
							lockSubPosition = true;

							orderLeftGroup.SetActive(false);
						}
						// Each further promotion in the same pass starts 900 ms after the previous
						// one.
						delay += 900;
					}
					else
					{
						keepAdding = false;
					}
				}
				else
				{
					keepAdding = false;
				}
				
			}

			for (int i = 0; i < orderingList.Count; i++)
			{
				orderingList[i].updateMoveLeft(moveLeft);
			}

			if (orderingList.Count + waitingList.Count == 0 && !Board.Instance.isLock())
			{
				StartCoroutine(Board.Instance.fillItems2());
			}
			
			orderLeftText.SetText((orderingList.Count + waitingList.Count).ToString());
		}

		public void processLose()
		{
			for (int i = 0; i < orderingList.Count; i++)
			{
				orderingList[i].lose();
			}
		}

		public int getFreeOrderNumber()
		{
			for (int i = 0; i < maxNumberPos; ++i)
				if (!markPosition[i]) return i;
			return -1;
		}

		public bool isOrdering(Item item)
		{
			int i = 0;
			for (; i < orderingList.Count && !orderingList[i].isOrdering(item); i++)
			{
			}
			return i < orderingList.Count;
		}
		
		public bool isOrdering(Tile tile)
		{
			int i = 0;
			for (; i < orderingList.Count && !orderingList[i].isOrdering(tile); i++)
			{
			}
			return i < orderingList.Count;
		}

		public IEnumerator waitToFinishEffect()
		{
			// Waits frame by frame until orderingCounter drops to zero or below, then two more
			// seconds only if there was something to wait for at the start.
			bool waitCharacterMove = orderingCounter > 0;
			while (orderingCounter > 0)
			{
				yield return null;
			}
			if (waitCharacterMove)
				yield return new WaitForSeconds(2);
		}
	}
}
