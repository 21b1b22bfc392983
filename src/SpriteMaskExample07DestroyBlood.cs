/*
 * Fades the sprite from opaque to transparent over three seconds after Start, then disables and
 * destroys its game object.
 */
using UnityEngine;

public class SpriteMaskExample07DestroyBlood : MonoBehaviour
{
	private float startTime;

  public SpriteRenderer sr;

	private void Start ()
	{
		this.startTime = Time.time;
	}

	private void Update ()
	{
    float t = (Time.time - this.startTime) / 3f;
		if (t > 1f)
		{
			base.enabled = false;
			Object.Destroy(base.gameObject);
      return;
		}
    // Also sets the RGB tint to white, for example alpha 0.5 at 1.5 seconds.
    sr.color = new Color(1.0F, 1.0F, 1.0F, 1.0f - t);
	}
}
