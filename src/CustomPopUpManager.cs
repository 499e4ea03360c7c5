using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;

public class CustomPopUpManager : MonoBehaviour, ErrorHandler.IVirtualErrorHandler
{
    public static CustomPopUpManager Instance;
    [SerializeField] private GameObject popUp;
    [SerializeField] private RTLTextMeshPro title, text, firstButtonText, secondButtonText;
    [SerializeField] private Button firstButton, secondButton;

    void Start()
    {
        Instance = this;
        firstButton.onClick.AddListener(Close);
        secondButton.onClick.AddListener(Close);
        ErrorHandler.Instance.SetVirtualErrorHandler(this);
    }

    public void ShowPopUp(string title, string text, string secondButtonLabel, string firstButtonLabel)
    {
        this.title.text = title;
        this.text.text = text;
        firstButtonText.text = firstButtonLabel;
        secondButtonText.text = secondButtonLabel;
        firstButton.gameObject.SetActive(!string.IsNullOrEmpty(firstButtonLabel));
        secondButton.gameObject.SetActive(!string.IsNullOrEmpty(secondButtonLabel));
        popUp.SetActive(true);
    }

    public void OnError(ServerException e)
    {
        ShowPopUp("خطا", e.Message, "", "باشه");
    }

    void Close()
    {
        popUp.SetActive(false);
    }
}
