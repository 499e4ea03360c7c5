// Stand-in for the Nakama.Helpers scripts that the game's scripts use, written for this project
// over the real NakamaClient package: the connection settings and the manager that logs in.
using System;
using UnityEngine;

namespace Nakama.Helpers
{
    public class NakamaConnectionData : ScriptableObject
    {
        public string scheme = "http";
        public string host = "127.0.0.1";
        public int port = 7350;
        public string serverKey = "defaultkey";
    }

    public class NakamaManager : MonoBehaviour
    {
        public const string CustomIdKey = "nakama.customId";
        public static NakamaManager Instance;
        public NakamaConnectionData connectionData;
        public IClient Client { get; private set; }
        public ISession Session { get; private set; }
        public ISocket Socket { get; private set; }
        public event Action onLoginSuccess;
        public event Action<string> onLoginFail;

        void Awake()
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>Authenticates with the custom id (creating the account), saves the id and opens the realtime socket.</summary>
        public async void LoginWithCoustomUdId(string id)
        {
            try
            {
                Client = new Client(connectionData.scheme, connectionData.host, connectionData.port, connectionData.serverKey);
                Session = await Client.AuthenticateCustomAsync(id);
                PlayerPrefs.SetString(CustomIdKey, id);
                Socket = Nakama.Socket.From(Client);
                await Socket.ConnectAsync(Session);
                onLoginSuccess?.Invoke();
            }
            catch (Exception e)
            {
                onLoginFail?.Invoke(e.Message);
            }
        }
    }
}
