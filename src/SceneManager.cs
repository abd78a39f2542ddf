/*
 * Loads scenes through Unity's scene manager and records the active scene's name just before each
 * load by index or name; ReloadScene reloads the current scene without touching that record.
 */
using UnityEngine;

/// <summary>
/// The one scene loader that lives across scenes; it remembers the scene it left for
/// LoadLastScene.
/// </summary>
public class SceneManager : MonoBehaviour
{
    public static SceneManager Instance;

    private string lastSceneName;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (Instance != this)
        {
            // A later copy, such as one placed in a scene loaded again, destroys its own object,
            // so Instance stays the first.
            Destroy(gameObject);
        }
    }

    public void ChangeScene(int sceneIndex)
    {
        lastSceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        UnityEngine.SceneManagement.SceneManager.LoadScene(sceneIndex);
    }

    public void ChangeSceneByName(string sceneName)
    {
        lastSceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName);
    }

    public void LoadLastScene()
    {
        if (!string.IsNullOrEmpty(lastSceneName))
        {
            // Going through ChangeSceneByName makes the scene being left the new last scene, so
            // two calls in a row swap back and forth between two scenes.
            ChangeSceneByName(lastSceneName);
        }
    }

    public void ReloadScene()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }
}
