using UnityEngine;

namespace dortatia
{
	public class Targeter : MonoBehaviour
	{
		public enum Type
		{
			/// <summary>
			/// The values start at 1, so a default 0 matches no type.
			/// </summary>
			FRUIT = 1,
			CHOCOLATE,
			BOSS,
			HIDDEN,
			HONEY,
			BISCUIT,
			MILK,
		}

		public enum Status
		{
			QUEUE,
			PREORDER,
			WAITING,
			SLEEPING,
			SHAKING,
			SAD,
			COMPLETED,
			LOSE,
		}

		public Type targetType = Type.FRUIT;
		public Status status;
		public bool multiple;
		private static readonly Vector2 INVALID_POSITON = new Vector2(-999, -999);
		public int orderPosition = -1;
		public int count = 8;
		protected int lastMove;

		// Use this for initialization
		void Start()
		{

		}

		// Update is called once per frame
		void Update()
		{
			
		}

		void gotoQueue()
		{
			
		}

		void gotoOrder()
		{
			
		}

		public bool isMultiple()
		{
			return multiple;
		}
		

		public virtual void updateMoveLeft(int moveLeft)
		{
			// lastMove of 0 means it is not set yet, so the first call stores the current moves as
			// the baseline.
			if (lastMove == 0)
			{
				lastMove = moveLeft;
			}
			// With 5 or fewer moves left the target shakes, and that comes before the sleep check.
			// Otherwise it sleeps after 5 moves with no progress since the baseline.
			if (moveLeft <= 5)
			{
				shaking();
			}
			else if (lastMove - moveLeft >= 5)
			{
				sleep();
			}
		}

		public virtual void sleep()
		{
			status = Status.SLEEPING;
		}

		public virtual void shaking()
		{
			status = Status.SHAKING;
		}

		public virtual void sad()
		{
			status = Status.SAD;
		}

		/// <summary>
		/// return the number of order continue when ...
		/// </summary>
		/// <returns></returns>
		public virtual int completeOrder()
		{
			status = Status.COMPLETED;
			// The GameObject is destroyed here, so the caller must not use the target after this
			// call. The 0 returned means no extra delay.
			Destroy(gameObject);
			return 0;
		}

		public virtual void lose()
		{
			status = Status.LOSE;
		}

		/// <summary>
		/// set object from queue position to order position,  delay after orderPosition(ms)
		/// </summary>
		/// <param name="orderPosition"></param>
		/// <param name="position"></param>
		/// <param name="delay"></param>
		public virtual void gotoOrderPosition(int orderPosition, Vector2 position, int delay = 0)
		{
			gameObject.SetActive(true);
			this.orderPosition = orderPosition;
			transform.position = position;
		}

		public virtual bool isOrderingItem(Item item)
		{
			return false;
		}

		public virtual bool isOrdering(Item item)
		{
			return false;
		}
		
		public virtual bool isOrdering(Tile tile)
		{
			return false;
		}

		/// <summary>
		/// replace orders of Item with Boom before boom.time then remove order
		/// if item is special and order is normal it will repalce order with similar type special
		/// return boom.time
		/// </summary>
		/// <param name="item"></param>
		/// <param name="delay"></param>
		/// <returns></returns>
		public virtual int makeOrder(Item item, int delay = 0)
		{
			return 0;
		}

		/// <summary>
		/// Return true if all target is Done
		/// </summary>
		/// <returns></returns>
		public virtual bool isCompleted()
		{
			// This is true once count reaches zero or below, and count starts at 8 unless it is
			// set.
			return count <= 0;
		}
	}
}
