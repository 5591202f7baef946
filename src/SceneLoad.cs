/*
 * On Awake, loads the scene with the given build index additively, unless a loaded scene already
 * has that build index.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoad : MonoBehaviour
{
    public int sceneIndex;

    private void Awake() {
        for (int i = 0; i < SceneManager.sceneCount; i++) {
            if (SceneManager.GetSceneAt(i).buildIndex == sceneIndex) {
                return;
            }
        }
        SceneManager.LoadScene(sceneIndex, LoadSceneMode.Additive);
    }
}
