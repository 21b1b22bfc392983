/*
 * Each frame turns every transform in the first array by a positive Z angle and every one in the
 * second by the same negative angle, at 10 degrees per second.
 */
using UnityEngine;

public class SpriteMaskExample06Rotator : MonoBehaviour
{
	public Transform[] clockwise;
	public Transform[] counterclockwise;
	
	private void Update ()
	{
		// Scaling by deltaTime keeps the speed the same at any frame rate.
		float angle = Time.deltaTime * 10f;
		for (int i = 0; i < this.clockwise.Length; i++)
		{
			this.clockwise[i].Rotate(0f, 0f, angle);
		}
		for (int j = 0; j < this.counterclockwise.Length; j++)
		{
			this.counterclockwise[j].Rotate(0f, 0f, -angle);
		}
	}
}
