/*
 * Passes the input field's text to the Nakama manager's custom-id login, and separately deletes
 * every saved PlayerPrefs key.
 */
using UnityEngine;
using TMPro;
using Nakama.Helpers;

public class CustomConnect : MonoBehaviour
{
    [SerializeField] private TMP_InputField field;

    public void Connect()
    {
        NakamaManager.Instance.LoginWithCoustomUdId(field.text);
    }
    public void ClearPlayerPrefs()
    {
        PlayerPrefs.DeleteAll();
    }
}
