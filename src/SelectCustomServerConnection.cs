/*
 * Replaces the Nakama manager's connection data with the chosen list entry and shows its name;
 * connectionIndex must be within the list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Nakama.Helpers;

public class SelectCustomServerConnection : MonoBehaviour
{
    [SerializeField] Text nameText;
    [SerializeField] List<NakamaConnectionData> connections = new List<NakamaConnectionData>();
    public void ApplyNewConnection(int connectionIndex) {
        NakamaManager.Instance.connectionData = connections[connectionIndex];
        nameText.text = connections[connectionIndex].name;
    }
}
