/*
 * Public methods that load the scene named by GameSceneName or quit the application.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
public class MenuManager : MonoBehaviour
{
    public string GameSceneName;
    public void PlayGame()
    {
        SceneManager.LoadScene(GameSceneName);
    }

    public void QuitGame()
    {
        Application.Quit();
    }
}
