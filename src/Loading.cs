using UnityEngine;

public class Loading : MonoBehaviour
{
    public static Loading Instance;
    [SerializeField] private GameObject panel;

    void Awake()
    {
        Instance = this;
    }

    public void ActiveLoading(bool active)
    {
        panel.SetActive(active);
    }
}
