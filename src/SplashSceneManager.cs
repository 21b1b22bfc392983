/*
 * Loads the main scene through the loading scene one tenth of a second after the splash scene
 * starts.
 */
using System.Collections;

using UnityEngine;

public class SplashSceneManager : MonoBehaviour
{
    private void Start()
    {
        StartCoroutine(LoadMainScene());
    }

    private IEnumerator LoadMainScene()
    {
        yield return new WaitForSeconds(0.1f);
        Transition.LoadScene("Main Scene");
    }
}
