/*
 * Switches scenes when loadEvent fires and quits the game when quitEvent fires. It listens only
 * while enabled, and either event may be left unset. Load adds the new scene first and then
 * unloads this component's own scene, so other loaded scenes stay.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using HitchLib;

/// <summary>
/// Swaps this scene for another when loadEvent is raised, keeping the scenes loaded beside it
/// (the shared one), and quits the game on quitEvent.
/// </summary>
public class SceneEventLoader : MonoBehaviour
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

    public GameEvent loadEvent;
    public int sceneIndex;
    public GameEvent quitEvent;

    private MethodEvent loadMethod, quitMethod;

    void Awake()
    {
        loadMethod = new MethodEvent(Load);
        // Application.Quit matches System.Action, so it is wrapped directly as the listener.
        quitMethod = new MethodEvent(Application.Quit);
    }

    void OnEnable()
    {
        // An unset event is skipped, so one component can be used only for loading or only for
        // quitting.
        if (loadEvent != null)
        {
            loadEvent.RegisterListener(loadMethod);
        }
        if (quitEvent != null)
        {
            quitEvent.RegisterListener(quitMethod);
        }
    }

    void OnDisable()
    {
        if (loadEvent != null)
        {
            loadEvent.UnregisterListener(loadMethod);
        }
        if (quitEvent != null)
        {
            quitEvent.UnregisterListener(quitMethod);
        }
    }

    private void Load()
    {
        SceneManager.LoadScene(sceneIndex, LoadSceneMode.Additive);
        // The unload is asynchronous and removes the scene holding this object, which disables
        // this component and unregisters its listeners.
        SceneManager.UnloadSceneAsync(gameObject.scene);
    }
}
