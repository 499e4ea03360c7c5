// Stand-ins for Unity's UI, Events and SceneManagement modules: the members that the game's
// scripts call, written for this project.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        readonly List<Action> listeners = new List<Action>();
        public void AddListener(Action call) => listeners.Add(call);
        public void Invoke() { foreach (var call in listeners.ToList()) call(); }
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour { public string text = ""; }
    public class Image : MonoBehaviour { public Sprite sprite; }
    public class Button : MonoBehaviour { public Events.UnityEvent onClick = new Events.UnityEvent(); }
    public class Toggle : MonoBehaviour { public bool isOn; }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { public string name; }
    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Destroys the objects of the scene that is left, but those kept by DontDestroyOnLoad, then raises sceneLoaded.</summary>
        public static void LoadScene(string sceneName)
        {
            foreach (var g in GameObject.live.Where(g => g.transform.parent == null && !g.keepOnLoad).ToList()) Object.Destroy(g);
            sceneLoaded?.Invoke(new Scene { name = sceneName }, LoadSceneMode.Single);
        }
    }
}
