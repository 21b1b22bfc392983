/*
 * Changes scene through the loading scene: the requested name is stored on GameManager, then the
 * loading scene is opened.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using Rainbow;

public class Transition : MonoBehaviour
{
    public static void LoadScene(string level)
    {
        Singleton<GameManager>.Instance.TargetSceneName = level;
        SceneManager.LoadScene("Loading Scene");
    }
}
