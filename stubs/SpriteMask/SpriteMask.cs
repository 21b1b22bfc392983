// Stand-in for the SpriteMask asset's component (library not available here): masking is visual only,
// so these calls change nothing.
using UnityEngine;

public class SpriteMask : MonoBehaviour
{
    public Texture2D texture { set { } }
    public void updateMask() { }
    public void updateSprites(Transform transform) { }
}
