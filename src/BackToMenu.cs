/*
 * Loads the StartMenu scene when an object with PlayerController enters this trigger.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class BackToMenu : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.GetComponent<PlayerController>())
        {
            SceneManager.LoadScene("StartMenu");
        }
    }
}
