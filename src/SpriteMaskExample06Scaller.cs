/*
 * Each frame squashes and stretches the target in opposite directions on X and Y by up to 20
 * percent along a sine of time.
 */
using UnityEngine;

public class SpriteMaskExample06Scaller : MonoBehaviour
{
	public Transform target;
	
	private void Update ()
	{
		float d = 0.2f * Mathf.Sin(Time.time);
		this.target.localScale = new Vector3(1f - d, 1f + d, 0f);
	}
}
