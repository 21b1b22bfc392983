using System;
using DarkTonic.PoolBoss;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace dortatia
{
	public class SpecialColor : MonoBehaviour
	{
		public ParticleSystem particleSystem;
		
		private Transform myTransform;

		// Use this for initialization
		void Start()
		{
			
		}

		void Awake()
		{
			myTransform = transform;
		}

		// Update is called once per frame
		void Update()
		{

		}

		/// <summary>
		/// Flight time in seconds grows with the square root of distance, so far targets are not
		/// much slower: a distance of 4 gives 0.35 + 2 * 0.1 = 0.55 s.
		/// </summary>
		public static float getEstimateTime(Vector2 p1, Vector2 p2)
		{
			return 0.35f + Mathf.Sqrt(Vector2.Distance(p1, p2)) * 0.1f;
		}
		
		public void initWithType(Vector2 p1, Vector2 p2, Item.Type type)
		{		
			myTransform.position = p1;

			// change angle
			float angle = getAngle(p1, p2);
			myTransform.eulerAngles = new Vector3(0, 0, -angle);

			// change type
			particleSystem.Stop();
			var tex = particleSystem.textureSheetAnimation;
			// The texture sheet frame is picked from the item type and held, so the particle shows
			// that type's frame.
			tex.frameOverTime = 0;
			tex.startFrame = (int) type;
			particleSystem.Play();

			// find middle point
			float d = Vector2.Distance(p1, p2) * 0.6f;
			Vector2 middle;
			// The control point sits 10 degrees off the straight line, bent to the side that
			// follows the sign of the angle, and a zero angle bends the same way as a negative
			// one.
			if (angle != 0)
			{
				middle = myTransform.TransformPoint(new Vector2(-d * Mathf.Sin(10 * Mathf.Deg2Rad) * angle / Mathf.Abs(angle), d * Mathf.Cos(10 * Mathf.Deg2Rad)));
			}
			else
			{
				middle = myTransform.TransformPoint(new Vector2(+d * Mathf.Sin(10 * Mathf.Deg2Rad), +d * Mathf.Cos(10 * Mathf.Deg2Rad)));
			}
			
			Vector3[] path = new Vector3[] { p1, middle, p2 };

			var tween = DOTween.Sequence();
			tween.SetAutoKill(true);
			// The curve takes exactly getEstimateTime, and callers use that same value to time the
			// recolour to the moment of arrival.
			tween.Append(myTransform.DOPath(path, getEstimateTime(p1, p2), PathType.CatmullRom, PathMode.Full3D, 10));
			tween.AppendCallback (() =>
					{
						// finish
						PoolBoss.Despawn(myTransform);
					}
				);
		}

		private float getAngle(Vector2 p1, Vector2 p2)
		{
			// The arguments are given as (dx, dy), so the angle is measured clockwise from
			// straight up, in degrees.
			return 180 * Mathf.Atan2(p2.x - p1.x, p2.y - p1.y) / Mathf.PI;
		}
	}
}
