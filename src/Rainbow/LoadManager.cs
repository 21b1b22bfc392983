/*
 * Drives the Facebook and Firebase login and data loading chain through named events. Each handler
 * records a LoadStatus and starts the next request, and that request's completion event runs the
 * next handler in turn. The chain goes player info, then picture, app requests, friends, Firebase
 * sign-in, the database snapshot, and finally each friend's data. The snapshot step compares
 * remote and local data before going on. After friends load, the status reaches Complete and open
 * popups are tidied away. In the load scene, CompleteUiHandle follows a second later; in other
 * scenes a success popup appears. Login errors and logouts return the status to a state that
 * LoadSceneManager also treats as finished.
 */
using UnityEngine;
using UnityEngine.Events;
using System.IO;
using System.Collections;
using DarkTonic.PoolBoss;

namespace Rainbow {
	public class LoadManager : Singleton<LoadManager> {
		[SerializeField]
		private LoadStatus mStatus;
		/// <summary>
		/// LoadSceneManager reads this each frame and leaves the load scene on CompleteUiHandle,
		/// FacebookIsNotLoggedIn or FacebookLogInError.
		/// </summary>
		public LoadStatus Status {
			get {
				return mStatus;
			}
			set {
				this.mStatus = value;
			}
		}

		protected LoadManager() {
		}

		private void Start () {
			// The chain only moves forward through these bindings, each of which ties one event
			// name to the handler that starts the next step.
			Singleton<EventManager>.Instance.StartListening("EventFacebookIsNotLoggedIn", OnEventFacebookIsNotLoggedIn);
			Singleton<EventManager>.Instance.StartListening("EventFacebookIsLoggedIn", OnEventFacebookIsLoggedIn);
			Singleton<EventManager>.Instance.StartListening("EventLoadFacebookInfoComplete", OnEventLoadFacebookInfoComplete);	
			Singleton<EventManager>.Instance.StartListening("EventLoadFacebookProfileComplete", OnEventLoadFacebookProfileComplete);
			Singleton<EventManager>.Instance.StartListening("EventLoadFacebookAppRequestComplete", OnEventLoadFacebookAppRequestComplete);
			Singleton<EventManager>.Instance.StartListening("EventLoadFacebookFriendComplete", OnEventLoadFacebookFriendComplete);

			Singleton<EventManager>.Instance.StartListening("EventFirebaseIsLoggedIn", OnEventFirebaseIsLoggedIn);		
			Singleton<EventManager>.Instance.StartListening("EventLoadFirebaseSnapshotComplete", OnEventLoadFirebaseSnapshotComplete);
			
			Singleton<EventManager>.Instance.StartListening("EventFecebookLoginError", OnEventFacebookLoginError);		
			Singleton<EventManager>.Instance.StartListening("EventFacebookIsLoggedOut", OnEventFacebookIsLoggedOut);
		}

		public void Init() {
		}

		private void OnEventFacebookIsNotLoggedIn() {
			mStatus = LoadStatus.FacebookIsNotLoggedIn;
		}
		private void OnEventFacebookIsLoggedIn() {
			mStatus = LoadStatus.FacebookIsLoggedIn;
			// Outside the load scene, a connecting popup is shown while the rest of the chain
			// runs.
			if (Singleton<GameManager>.Instance.ActiveSceneName != "Load Scene") {
				ShowConnectingFacebookPopup();
			}
			FacebookWrapper.GetPlayerInfo();
		}
		private void OnEventLoadFacebookInfoComplete() {
			mStatus = LoadStatus.LoadFacebookInfoComplete;
			FacebookWrapper.GetPlayerPicture();
		}
		private void OnEventLoadFacebookProfileComplete() {
			mStatus = LoadStatus.LoadFacebookProfileComplete;
			FacebookWrapper.GetAppRequest(true);
		}
		private void OnEventLoadFacebookAppRequestComplete() {
			mStatus = LoadStatus.LoadFacebookAppRequestComplete;
			FacebookWrapper.GetMyFriend();
		}
		private void OnEventLoadFacebookFriendComplete() {
			mStatus = LoadStatus.LoadFacebookFriendComplete;
			FirebaseWrapper.SignInWithFacebookCredential();
		}
		private void OnEventFirebaseIsLoggedIn() {
			mStatus = LoadStatus.FirebaseIsLoggedIn;
			StartCoroutine(FirebaseWrapper.LoadFromDatabase());
		}
		private void OnEventLoadFirebaseSnapshotComplete() {
			mStatus = LoadStatus.LoadFirebaseSnapShotComplete;
			bool loadFriend = false;
			// No remote data: the local file is uploaded if one exists, and loading goes on to
			// friends either way.
			if (Singleton<GameManager>.Instance.SnapShot.Value == null) {
				if (File.Exists(Singleton<GameManager>.Instance.LocalDataFile())) {
					StartCoroutine(FirebaseWrapper.SaveToDatabase());
				}
				loadFriend = true;
			}
			else if (!File.Exists(Singleton<GameManager>.Instance.LocalDataFile())) {
				Singleton<GameManager>.Instance.LoadFromDatabase();

				if (Utility.FindMapSceneManager()) {
					Utility.FindMapSceneManager().GetComponent<MapSceneManager>().HandleLevelUi();
				}
				loadFriend = true;
			}
			else if (Singleton<GameManager>.Instance.DatabaseSessionId() == Singleton<GameManager>.Instance.SessionID) {
				loadFriend = true;
			} else {
				mStatus = LoadStatus.ShowFirebaseSnapshotUiWarning;
				ShowFirebaseSnapshotUiWarningPopup();
			}

			if (loadFriend) {
				StartCoroutine(LoadFriendFirebaseSnapshot());		
			}
		}

		public IEnumerator LoadFriendFirebaseSnapshot() {
			// Friends load one after another, and each coroutine finishes before the next starts.
			foreach (Friend friend in Singleton<GameManager>.Instance.MyFriends) {
				yield return StartCoroutine(FirebaseWrapper.LoadFriendInfoFromDatabase(friend.FacebookId));
			}
			// The status passes through this value in the same frame with no yield, so code that
			// polls it only ever sees Complete.
			mStatus = LoadStatus.LoadFirebaseFriendSnapshotComplete;

			mStatus = LoadStatus.Complete;
			yield return new WaitForSeconds(1f);
			// hide loading facebook popup if it is showing
			PopupObject connectingFacebookPopup = Singleton<GameManager>.Instance.GetPopupObject(PopupObjectType.ConnectingFacebookPopup);
			if (connectingFacebookPopup != null) {
				connectingFacebookPopup.Popup.Hide();
			}
			// hide snapshot ui warning popup if it is showing
			PopupObject firebaseSnapshotUiWarningPopup = Singleton<GameManager>.Instance.GetPopupObject(PopupObjectType.FirebaseSnapshotUiWarningPopup);
			if (firebaseSnapshotUiWarningPopup != null) {
				firebaseSnapshotUiWarningPopup.Popup.DestroyPopup();
			}

			// In the load scene the status becomes CompleteUiHandle one second later, which lets
			// LoadSceneManager switch scenes; elsewhere the success popup waits for the connecting
			// popup to close.
			if (Singleton<GameManager>.Instance.ActiveSceneName != "Load Scene") {
				StartCoroutine(StartShowConnectSuccessPopup());
			}
			else {
				yield return new WaitForSeconds(1f);
				mStatus = LoadStatus.CompleteUiHandle;
			}
		}
		private IEnumerator StartShowConnectSuccessPopup() {
			// Checks each frame until the connecting popup is gone, so the success popup opens
			// only after it has closed.
			while (Singleton<GameManager>.Instance.GetPopupObject(PopupObjectType.ConnectingFacebookPopup) != null) {
				yield return new WaitForEndOfFrame();
			}
			ShowConnectSuccessPopup();
		}

		private void ShowFirebaseSnapshotUiWarningPopup() {
			GameObject canvas = Utility.FindCanvas();
			if (canvas) {
				Transform popup = PoolBoss.Spawn("Firebase Snapshot Ui Warning Popup", new Vector3(), Quaternion.identity, canvas.transform);
				popup.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
				popup.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);
				popup.GetComponent<FirebaseSnapshotUiWarningPopup>().Show();
			}
		}

		private void ShowConnectingFacebookPopup() {
			GameObject canvas = null;
			// The canvas depends on the scene: Gameplay uses the game UI, and the map and main
			// scenes use the main canvas; in any other scene, the load scene included, nothing is
			// spawned.
			if (Singleton<GameManager>.Instance.ActiveSceneName == "Map Scene" || Singleton<GameManager>.Instance.ActiveSceneName == "Main Scene") {
				canvas = Utility.FindCanvas();
			} else if (Singleton<GameManager>.Instance.ActiveSceneName == "Gameplay") {
				canvas = Utility.FindGameUI();
			}
			if (canvas) {
				Transform popup = PoolBoss.Spawn("Connecting Facebook Popup", new Vector3(), Quaternion.identity, canvas.transform);
				popup.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
				popup.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);
				popup.GetComponent<ConnectingFacebookPopup>().Show();
			}
		}
		private void ShowConnectSuccessPopup() {
			GameObject canvas = null;
			if (Singleton<GameManager>.Instance.ActiveSceneName == "Map Scene" || Singleton<GameManager>.Instance.ActiveSceneName == "Main Scene") {
				canvas = Utility.FindCanvas();
			} else if (Singleton<GameManager>.Instance.ActiveSceneName == "Gameplay") {
				canvas = Utility.FindGameUI();
			}
			if (canvas) {
				Transform popup = PoolBoss.Spawn("Connect Success Popup", new Vector3(), Quaternion.identity, canvas.transform);
				popup.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
				popup.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);
				popup.GetComponent<ConnectSuccessPopup>().Show();
			}
		}

		/// <summary>
		/// Outside the load scene the failure popup is shown; in every scene Facebook is logged out
		/// and the status is set to the error, which lets LoadSceneManager move on.
		/// </summary>
		public void OnEventFacebookLoginError () {
			if (Singleton<GameManager>.Instance.ActiveSceneName != "Load Scene") {
				StartCoroutine(ShowConnectionFailedPopup());
			}
			FacebookWrapper.LogOut();
			mStatus = LoadStatus.FacebookLogInError;
		}
		private IEnumerator ShowConnectionFailedPopup() {
			PopupObject connectingFacebookPopup = Singleton<GameManager>.Instance.GetPopupObject(PopupObjectType.ConnectingFacebookPopup);
			if (connectingFacebookPopup != null) {
				connectingFacebookPopup.Popup.Hide();
			}

			// Waits until the connecting popup is gone, then half a second more, before opening
			// the failure popup.
			while (Singleton<GameManager>.Instance.GetPopupObject(PopupObjectType.ConnectingFacebookPopup) != null) {
				yield return new WaitForEndOfFrame();
			}
			yield return new WaitForSeconds(0.5f);

			GameObject canvas = null;
			if (Singleton<GameManager>.Instance.ActiveSceneName == "Map Scene" || Singleton<GameManager>.Instance.ActiveSceneName == "Main Scene") {
				canvas = Utility.FindCanvas();
			} else if (Singleton<GameManager>.Instance.ActiveSceneName == "Gameplay") {
				canvas = Utility.FindGameUI();
			}
			if (canvas) {
				Transform popup = PoolBoss.Spawn("Connection Failed Popup", new Vector3(), Quaternion.identity, canvas.transform);
				popup.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
				popup.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);
				popup.GetComponent<ConnectionFailedPopup>().Show();
			}
		}

		/// <summary>
		/// Also signs out of Firebase and returns the status to not logged in.
		/// </summary>
		private void OnEventFacebookIsLoggedOut() {
			FirebaseWrapper.SignOut();
			mStatus = LoadStatus.FacebookIsNotLoggedIn;
		}

	}
}
