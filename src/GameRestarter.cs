using UnityEngine;
using UnityEngine.SceneManagement;
using Nakama.Helpers;

public class GameRestarter : MonoBehaviour
{
    /// <summary>
    /// Destroys the objects that live across scenes and loads the first scene again.
    /// </summary>
    public static void RestartComplatly()
    {
        Destroy(MultiplayerManager.Instance.gameObject);
        Destroy(NakamaManager.Instance.gameObject);
        SceneManager.LoadScene("MainMenu");
    }
}
