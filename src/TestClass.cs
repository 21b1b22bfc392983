/*
 * Both coroutines run up to their first yield inside Start, so i goes 10 then 8; after two seconds
 * it becomes 9, and after three seconds "9" is logged.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TestClass : MonoBehaviour {

  public int i = 0;

  void Start () {
    StartCoroutine(testCoroutine());
    StartCoroutine(testCoroutine2());
    i = 8;
  }
  IEnumerator testCoroutine() {
    i = 10;
    yield return new WaitForSeconds(3);
    Debug.LogWarning(i.ToString());
  }
  IEnumerator testCoroutine2() {
    yield return new WaitForSeconds(2);
    i = 9;
  }
}
