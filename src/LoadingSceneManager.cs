/*
 * Loads the scene named in the game manager's TargetSceneName in the background, from a loading
 * scene. The name is cleared after reading so each request is used once. The script then logs how
 * long the load took and destroys its own object.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class LoadingSceneManager : MonoBehaviour {

	void Start () {
		// Kept across the scene change so the coroutine can finish timing and log the load; it
		// destroys itself then.
		DontDestroyOnLoad(gameObject);
		Rainbow.GameManager.Instance.ActiveSceneName = SceneManager.GetActiveScene().name;
		StartCoroutine(LoadTargetScene());
	}
	
	private IEnumerator LoadTargetScene() {
		yield return new WaitForSeconds(0.1f);

		string targetScene = Rainbow.GameManager.Instance.TargetSceneName;
		Rainbow.GameManager.Instance.TargetSceneName = string.Empty;

		if (!string.IsNullOrEmpty(targetScene)) {
			// Real time since startup is used, so the time scale does not affect the measured load
			// time.
			float loadingTime = Time.realtimeSinceStartup;

			AsyncOperation async = SceneManager.LoadSceneAsync(targetScene);
			// Activation is held until progress reaches 0.9, which is where Unity stops and waits
			// for activation; the loop checks every 0.1 s.
			async.allowSceneActivation = false;
			while (!async.isDone) {
				if (async.progress >= 0.9f) {
					async.allowSceneActivation = true;
				}
				yield return new WaitForSeconds(0.1f);
			}

			loadingTime = Time.realtimeSinceStartup - loadingTime;
			dortatia.Singleton<dortatia.AnalyticsManager>.Instance.logSceneLoadingTime(targetScene, loadingTime);
			yield return null;
		}
		// The object is destroyed even when no target name was set.
		Destroy(gameObject);
	}

}
