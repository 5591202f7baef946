/*
 * Reports gameplay to a remote stats endpoint by posting form data. Listeners turn game events
 * such as room init, death, save and votes into posts, and Update reports the first room once the
 * player presses a direction. OnEnable sends a start event, and every event post carries a session
 * id and the whole seconds counted in timeElapsed. Posts run in coroutines that retry up to ten
 * times and report through the static API_SUCCESS and API_RETURN_VALUE, which later requests
 * overwrite. The component runs in edit mode, but Awake, Start and OnEnable do nothing there.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using HitchLib;

[ExecuteInEditMode]
public class RoomAnalytics : MonoBehaviour {

	private class MethodEvent : IGameEventListener {
		private readonly System.Action method;
		public MethodEvent(System.Action method) {
			this.method = method;
		}
		public void OnEventRaised() {
			method();
		}
	}

	public GameEvent roomInitEvent;
	public GameEvent playerDeathEvent;
	public GameEvent gameCloseEvent;
	public GameEvent quitGameEvent;
	public GameEvent voteUpEvent;
	public GameEvent voteDownEvent;
	public GameEvent saveEvent;
	public GameEvent loadEvent;
	public GameEvent publishEvent;
	public GameEvent testEvent;
	public GameEvent editEvent;
	
	public IntVariable screenX;
	public IntVariable screenY;
	public IntVariable screenWidth;
	public IntVariable screenHeight;

	public TextAsset versionFile;

	/// <summary>
	/// Set once the first direction is pressed; after that, Update stops watching input and only
	/// counts time.
	/// </summary>
	private bool editorMode = false;
	private bool firstRoom = false;

	/// <summary>
	/// Counts seconds while the application has focus, but only after the first room is reported or
	/// in editor mode. It is sent truncated to whole seconds.
	/// </summary>
	private double timeElapsed = -1;

	private MethodEvent roomInitMethod;
	private MethodEvent playerDeathMethod;
	private MethodEvent gameCloseMethod;
	private MethodEvent voteUpMethod;
	private MethodEvent voteDownMethod;
	private MethodEvent saveMethod;
	private MethodEvent loadMethod;
	private MethodEvent publishMethod;
	private MethodEvent testMethod;
	private MethodEvent editMethod;

	/// <summary>
	/// Level name sent with the start event. An empty value means the selected published level, and
	/// level_editor turns on editor mode.
	/// </summary>
	public string roomName = "main_game";

	private void Awake() {
		if(!Application.isPlaying) { return; }
		roomInitMethod = new MethodEvent(InitRoom);
		playerDeathMethod = new MethodEvent(PlayerDeath);
		gameCloseMethod = new MethodEvent(GameClose);
		voteUpMethod = new MethodEvent(VoteUp);
		voteDownMethod = new MethodEvent(VoteDown);
		saveMethod = new MethodEvent(Save);
		loadMethod = new MethodEvent(Load);
		publishMethod = new MethodEvent(Publish);
		testMethod = new MethodEvent(Test);
		editMethod = new MethodEvent(Edit);
	}

	private void Start() {
		if(!Application.isPlaying) { return; }
		// An empty roomName is replaced by the selected level's id. API_SendEvent sends nothing
		// while roomName stays empty.
		if(roomName == "") {
			roomName = PublishedLevelSelector.currentLevelUUID;
		} else if(roomName == "level_editor") {
			editorMode = true;
			// Editor mode always starts a fresh session id.
			uuid = "";
		}
		// A new id is 20 characters picked at random from UUID_TOKENS. uuid is static, so an
		// existing id is kept.
		if(uuid == "") {
			for(int i = 0; i < 20; ++i) {
				uuid += UUID_TOKENS[Random.Range(0, UUID_TOKENS.Length)];
			}
		}
	}

	readonly static string UUID_TOKENS = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
	public static readonly string API_URL = System.Environment.GetEnvironmentVariable("STATS_API_URL") ?? "https://game-stats.example/api/ld42_test.php";
	/// <summary>
	/// Results of the latest request; each request clears them when it starts.
	/// </summary>
	public static string API_RETURN_VALUE = null;
	public static bool API_SUCCESS = false;
	public static string uuid = "";

	private void OnEnable() {
		if(!Application.isPlaying) { return; }
		roomInitEvent.RegisterListener(roomInitMethod);
		playerDeathEvent.RegisterListener(playerDeathMethod);
		gameCloseEvent.RegisterListener(gameCloseMethod);
		voteUpEvent.RegisterListener(voteUpMethod);
		voteDownEvent.RegisterListener(voteDownMethod);
		saveEvent.RegisterListener(saveMethod);
		loadEvent.RegisterListener(loadMethod);
		publishEvent.RegisterListener(publishMethod);
		testEvent.RegisterListener(testMethod);
		editEvent.RegisterListener(editMethod);
		// Listeners are registered before the start event is sent, and timeElapsed restarts at 0
		// each time the component is enabled.
		API_Start(versionFile.text, roomName);
		timeElapsed = 0;
	}

	private void OnDisable() {
		uuid = "";
		roomInitEvent.UnregisterListener(roomInitMethod);
		playerDeathEvent.UnregisterListener(playerDeathMethod);
		gameCloseEvent.UnregisterListener(gameCloseMethod);
		voteUpEvent.UnregisterListener(voteUpMethod);
		voteDownEvent.UnregisterListener(voteDownMethod);
		saveEvent.UnregisterListener(saveMethod);
		loadEvent.UnregisterListener(loadMethod);
		publishEvent.UnregisterListener(publishMethod);
		testEvent.UnregisterListener(testMethod);
		editEvent.UnregisterListener(editMethod);
	}

	private void Update() {
		// Until the first direction press, time does not count and the starting screen is reported
		// once. Editor mode skips this step and counts time from the start.
		if(!firstRoom && !editorMode) {
			if(Input.GetButtonDown("Up") || Input.GetButtonDown("Left") || Input.GetButtonDown("Right") || Input.GetButtonDown("Down")) {
				firstRoom = true;
				API_Room(screenX.value, screenY.value);
			}
		} else if(Application.isFocused) {
			timeElapsed += Time.deltaTime;
		}
	}

	private void OnApplicationQuit() {
		// The close post is started but not awaited.
		StartCoroutine(API_Simple("close"));
	}

	private void VoteUp() {
		StartCoroutine(API_Simple("up_vote"));
	}

	private void VoteDown() {
		StartCoroutine(API_Simple("down_vote"));
	}

	private void Save() {
		StartCoroutine(API_Simple("save"));
	}

	private void Load() {
		StartCoroutine(API_Simple("load"));
	}

	private void Publish() {
		StartCoroutine(API_Simple("publish"));
	}

	private void Test() {
		StartCoroutine(API_Simple("test"));
	}

	private void Edit() {
		StartCoroutine(API_Simple("edit"));
	}

	private void GameClose() {
		StartCoroutine(COR_GameClose());
	}

	/// <summary>
	/// Waits for the close post, including its retries, before raising the quit event.
	/// </summary>
	private IEnumerator COR_GameClose() {
		yield return API_Simple("close");
		quitGameEvent.Raise();
	}

	/// <summary>
	/// Adds session and time to an event form and posts it. With an empty roomName it stops at
	/// once, leaving API_SUCCESS false.
	/// </summary>
	public IEnumerator API_SendEvent(WWWForm postData) {
		API_SUCCESS = false;
		if(roomName == "") { yield break; }
		postData.AddField("session", uuid);
		postData.AddField("time", (int)timeElapsed);
		yield return API_SendMessage(postData);
	}

	/// <summary>
	/// Up to 10 posts; a network error waits 5 s, an HTTP error or any reply other than "OKAY"
	/// waits 1 s. Each request retries on its own result; API_SUCCESS, shared by all of them, is
	/// left with the result of the last to finish.
	/// </summary>
	public IEnumerator API_SendMessage(WWWForm postData) {
		API_SUCCESS = false;
		bool success = false;
		int tries = 0;
		UnityWebRequest www;
		do {
			++tries;
			www = UnityWebRequest.Post(API_URL, postData);
			www.SendWebRequest();
			// Polls once per frame until the request completes or fails.
			while(!www.isDone && !www.isHttpError && !www.isNetworkError) {
				yield return null;
			}
			if(www.isNetworkError) {
				yield return new WaitForSeconds(5.0f);
			} else if(www.isHttpError || www.downloadHandler.text.Trim() != "OKAY") {
				yield return new WaitForSeconds(1.0f);
			} else {
				success = true;
			}
		} while(!success && tries < 10);
		API_SUCCESS = success;
		// Logs the last reply body, whether or not the request succeeded.
		Debug.Log(www.downloadHandler.text);
	}

	/// <summary>
	/// Like API_SendMessage, but any reply without an error counts as success and its body is kept
	/// in API_RETURN_VALUE. After 10 failures the value stays null.
	/// </summary>
	public IEnumerator API_GetData(WWWForm postData) {
		API_SUCCESS = false;
		API_RETURN_VALUE = null;
		bool success = false;
		int tries = 0;
		UnityWebRequest www;
		do {
			++tries;
			www = UnityWebRequest.Post(API_URL, postData);
			www.SendWebRequest();
			while(!www.isDone && !www.isHttpError && !www.isNetworkError) {
				yield return null;
			}
			if(www.isNetworkError) {
				yield return new WaitForSeconds(5.0f);
			} else if(www.isHttpError) {
				yield return new WaitForSeconds(1.0f);
			} else {
				success = true;
			}
		} while(!success && tries < 10);
		API_SUCCESS = success;
		if(API_SUCCESS) {
			API_RETURN_VALUE = www.downloadHandler.text;
		}
	}

	public Coroutine API_Start(string version, string level) {
		WWWForm form = new WWWForm();
		form.AddField("event", "start");
		form.AddField("platform", "macos");
		form.AddField("version", version);
		form.AddField("level", level);
		return StartCoroutine(API_SendEvent(form));
	}

	/// <summary>
	/// Room and death events return early in editor mode, while the start event and the simple
	/// events are still sent.
	/// </summary>
	public void API_Room(int x, int y) {
		if(editorMode) { return; }
		WWWForm form = new WWWForm();
		form.AddField("event", "room");
		form.AddField("x", x);
		form.AddField("y", y);
		StartCoroutine(API_SendEvent(form));
	}

	public void API_Death(PlayerController.DeathType death) {
		if(editorMode) { return; }
		WWWForm form = new WWWForm();
		form.AddField("event", "death");
		// The death type is sent as its enum name, for example BLUE_SLIME.
		form.AddField("type", death.ToString());
		StartCoroutine(API_SendEvent(form));
	}

	public IEnumerator API_GetLevelData(string level_uuid) {
		WWWForm form = new WWWForm();
		form.AddField("data_level", level_uuid);
		yield return API_GetData(form);
		// On success the level data is stored on PublishedLevelSelector and the shared return
		// value is cleared. On failure currentLevelData keeps its old value.
		if(API_RETURN_VALUE != null) {
			PublishedLevelSelector.currentLevelData = API_RETURN_VALUE;
			API_RETURN_VALUE = null;
		}
	}

	/// <summary>
	/// Votes bypass API_SendEvent, so they carry no session or time and are sent even when roomName
	/// is empty.
	/// </summary>
	public void API_Vote_Up(string level_uuid) {
		WWWForm form = new WWWForm();
		form.AddField("vote_level", level_uuid);
		form.AddField("vote_type", "up");
		StartCoroutine(API_SendMessage(form));
	}

	public void API_Vote_Down(string level_uuid) {
		WWWForm form = new WWWForm();
		form.AddField("vote_level", level_uuid);
		form.AddField("vote_type", "down");
		StartCoroutine(API_SendMessage(form));
	}

	/// <summary>
	/// Returns the event coroutine without starting it; callers either start it or yield it, as
	/// COR_GameClose does.
	/// </summary>
	public IEnumerator API_Simple(string eventID) {
		WWWForm form = new WWWForm();
		form.AddField("event", eventID);
		return API_SendEvent(form);
	}

	public void InitRoom() {
		API_Room(screenX.value, screenY.value);
	}

	/// <summary>
	/// Reads the static PlayerController.deathType, which PlayerController resets to UNKNOWN once
	/// it has shown the death.
	/// </summary>
	public void PlayerDeath() {
		API_Death(PlayerController.deathType);
	}
}
