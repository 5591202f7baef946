using UnityEngine;
using HitchLib;

/// <summary>
/// Swaps the editor for the hero and back: a test stashes the world and plays it, and editing puts
/// the world back as it was. Listens to the test and edit events while enabled.
/// </summary>
public class PlayModeManager : MonoBehaviour
{
    private class MethodEvent : IGameEventListener
    {
        private readonly System.Action method;
        public MethodEvent(System.Action method)
        {
            this.method = method;
        }
        public void OnEventRaised()
        {
            method();
        }
    }

    public GameEvent testEvent;
    public GameEvent editEvent;
    public GameEvent roomInitEvent;
    public GameEvent roomSaveEvent;

    public WorldSerialization worldSerialization;
    public EditController editController;
    public PlayerController player;

    private MethodEvent testMethod, editMethod;
    private bool testing = false;

    void Awake()
    {
        testMethod = new MethodEvent(StartTest);
        editMethod = new MethodEvent(StopTest);
    }

    void OnEnable()
    {
        testEvent.RegisterListener(testMethod);
        editEvent.RegisterListener(editMethod);
    }

    void OnDisable()
    {
        testEvent.UnregisterListener(testMethod);
        editEvent.UnregisterListener(editMethod);
    }

    public void StartTest()
    {
        if (testing)
        {
            return;
        }
        testing = true;
        // The editor goes first, so its cursor preview is off the map before the world is stashed.
        editController.enabled = false;
        worldSerialization.StashWorld();
        player.enabled = true;
        roomInitEvent.Raise();
        roomSaveEvent.Raise();
    }

    public void StopTest()
    {
        if (!testing)
        {
            return;
        }
        testing = false;
        player.enabled = false;
        player.StopAllCoroutines();
        worldSerialization.UnstashWorld();
        editController.enabled = true;
    }
}
