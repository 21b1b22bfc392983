/*
 * Swings the target back and forth along the min-to-max vector on a sine wave, centred on where it
 * started.
 */
using UnityEngine;

public class SpriteMaskExample06Translator : MonoBehaviour
{
	public Transform target;
	
	public Vector2 min;
	
	public Vector2 max;
	
	private Vector2 basePosition;
	
	private Vector2 deltaPosition;
	
	private void Start ()
	{
		this.basePosition = this.target.localPosition;
		// Only the difference of min and max is used; for example min (0,0) and max (2,1) move the
		// target between start minus (2,1) and start plus (2,1).
		this.deltaPosition = this.max - this.min;
	}
	
	private void Update ()
	{
		float swing = Mathf.Sin(Time.time);
		Vector2 offset = this.deltaPosition;
		offset.Scale(new Vector2(swing, swing));
		// Assigning a Vector2 sets the local Z to 0.
		this.target.localPosition = this.basePosition + offset;
	}
}
