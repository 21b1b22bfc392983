/*
 * Logs the renderer's world-space bounds width as a warning once, at start.
 */
using UnityEngine;

public class Test : MonoBehaviour {
  public Renderer render;

  void Start () {
    Bounds bounds = render.bounds;
    Vector3 size = bounds.size;
    Debug.LogWarning(size.x.ToString());
  }
  
  void Update () {
  }
}
