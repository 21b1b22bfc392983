/*
 * Runs the load scene. On start it records the active scene name and initialises the load manager
 * and the Facebook wrapper. Each frame it shows the load status and switches to the main scene
 * once loading is complete or Facebook login was skipped or failed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Text.RegularExpressions;

using Rainbow;

	public class LoadSceneManager : MonoBehaviour {
		public Text StatusText;

		/// <summary>
		/// Cleared on the switch, so LoadScene is requested only once.
		/// </summary>
		private bool mLoadFinish = true;

		private void Start () {
			GameManager.Instance.ActiveSceneName = SceneManager.GetActiveScene().name;
			LoadManager.Instance.Init();
			FacebookWrapper.Init();
		}

		private void Update () {
			if (Input.GetKeyDown(KeyCode.Escape)) {
				Application.Quit();
			}

			string status = LoadManager.Instance.Status.ToString();
			// Splits the enum name at each lowercase-to-uppercase change, so
			// LoadFacebookInfoComplete becomes "Load Facebook Info Complete".
			StatusText.text = Regex.Replace(status, "([a-z])([A-Z])", "$1 $2");
			if (mLoadFinish) {
				if (LoadManager.Instance.Status == LoadStatus.CompleteUiHandle || LoadManager.Instance.Status == LoadStatus.FacebookIsNotLoggedIn || LoadManager.Instance.Status == LoadStatus.FacebookLogInError) {
					mLoadFinish = false;
					SceneManager.LoadScene("Main Scene");
				}
			}
		}
	}
