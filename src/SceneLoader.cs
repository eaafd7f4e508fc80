using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The behaviour of the Loading scene: it goes on to the scene that was set as the target.
/// </summary>
public class SceneLoader : MonoBehaviour
{
    private static string targetScene;

    public static void SetTargetScene(string sceneName)
    {
        targetScene = sceneName;
    }

    void Start()
    {
        SceneManager.LoadScene(targetScene);
    }
}
