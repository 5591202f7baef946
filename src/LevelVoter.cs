/*
 * Turns the up-vote and down-vote game events into vote requests on the RoomAnalytics component
 * for the published level currently selected. Listener wrappers are built in Awake and are
 * registered only while the component is enabled. When no level is selected, a raised vote event
 * sends nothing.
 */
using UnityEngine;
using HitchLib;

public class LevelVoter : MonoBehaviour {

	/// <summary>
	/// Adapts a plain delegate to the listener interface, so a private method can subscribe to a
	/// GameEvent.
	/// </summary>
	public class MethodEvent : IGameEventListener {
		private readonly System.Action method;
		public MethodEvent(System.Action method) {
			this.method = method;
		}
		public void OnEventRaised() {
			method();
		}
	}

	public GameEvent upVoteEvent;
	public GameEvent downVoteEvent;

	public RoomAnalytics apiAccess;

	private MethodEvent upVoteMethod;
	private MethodEvent downVoteMethod;

	private void Awake() {
		upVoteMethod = new MethodEvent(UpVote);
		downVoteMethod = new MethodEvent(DownVote);
	}

	private void OnEnable() {
		upVoteEvent.RegisterListener(upVoteMethod);
		downVoteEvent.RegisterListener(downVoteMethod);
	}

	private void OnDisable() {
		upVoteEvent.UnregisterListener(upVoteMethod);
		downVoteEvent.UnregisterListener(downVoteMethod);
	}

	private void UpVote() {
		if(PublishedLevelSelector.currentLevelUUID != null) {
			apiAccess.API_Vote_Up(PublishedLevelSelector.currentLevelUUID);
		}
	}

	private void DownVote() {
		if(PublishedLevelSelector.currentLevelUUID != null) {
			apiAccess.API_Vote_Down(PublishedLevelSelector.currentLevelUUID);
		}
	}
}
