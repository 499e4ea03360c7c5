using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Nakama;
using Nakama.Helpers;
using Nakama.TinyJson;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MultiplayerManager : MonoBehaviour
{
    public enum State { MainMenuOfline, MainMenu }
    public enum MatchType { twoPlayer, fourPlayer }

    public const long MoveOpCode = 1;
    public const long CustomDataOpCode = 2;
    public const long MatchDataOpCode = 3;

    public static MultiplayerManager Instance;
    public State state = State.MainMenuOfline;
    public SkinsSO skins;
    public PlayerData playerData = new PlayerData();
    public Action<MatchData> OnMatchDataRecive;

    private SynchronizationContext mainThread;
    private IMatch match;
    private MatchData initMatchData;

    void Awake()
    {
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        mainThread = SynchronizationContext.Current;
        NakamaManager.Instance.onLoginSuccess += OnLoginSuccess;
        NakamaManager.Instance.onLoginFail += LoginFailed;
    }

    private void LoginFailed(string message)
    {
        ErrorHandler.Instance.ShowError(new ServerException(ServerException.ErrorCode.Login, message));
    }

    private async void OnLoginSuccess()
    {
        var socket = NakamaManager.Instance.Socket;
        // Socket events come on the socket's own thread; the game handles them on the main thread.
        socket.ReceivedMatchmakerMatched += matched => mainThread.Post(_ => JoinMatch(matched), null);
        socket.ReceivedMatchState += matchState => mainThread.Post(_ => ReciveMatchState(matchState), null);
        try
        {
            var result = await Rpc("get_player_data");
            playerData = result.Payload.FromJson<PlayerData>();
            state = State.MainMenu;
        }
        catch (Exception e)
        {
            LoginFailed(e.Message);
        }
    }

    private Task<IApiRpc> Rpc(string id)
    {
        return NakamaManager.Instance.Client.RpcAsync(NakamaManager.Instance.Session, id);
    }

    public async Task<LeaderboardData> GetLeaderboard(string rpcId)
    {
        try
        {
            var result = await Rpc(rpcId);
            return result.Payload.FromJson<LeaderboardData>();
        }
        catch (Exception e)
        {
            throw new ServerException(ServerException.ErrorCode.GetLeaderbord, e.Message);
        }
    }

    public async Task<List<MassageResult>> GetNews()
    {
        var result = await Rpc("get_news");
        return result.Payload.FromJson<List<MassageResult>>();
    }

    public string GetPlayerID()
    {
        return NakamaManager.Instance.Session.UserId;
    }

    public MatchData GetInitMatchData()
    {
        return initMatchData;
    }

    /// <summary>
    /// Starts an online match: the player waits in the matchmaker for 2 or 4 players.
    /// </summary>
    public async void FindMatch(MatchType matchType)
    {
        MatchMaker.config.onlineGame = true;
        MatchMaker.config.onlineMatchType = matchType;
        initMatchData = null;
        int players = matchType == MatchType.twoPlayer ? 2 : 4;
        await NakamaManager.Instance.Socket.AddMatchmakerAsync("*", players, players);
    }

    private async void JoinMatch(IMatchmakerMatched matched)
    {
        match = await NakamaManager.Instance.Socket.JoinMatchAsync(matched);
    }

    private void ReciveMatchState(IMatchState matchState)
    {
        var data = JsonUtility.FromJson<MatchData>(Encoding.UTF8.GetString(matchState.State));
        if (initMatchData == null)
        {
            initMatchData = data;
            Door.mainLoading.CloseDoor(() => SceneManager.LoadScene("GameScene"));
        }
        else
        {
            OnMatchDataRecive?.Invoke(data);
        }
    }

    public void SendMoveMessage(MoveMessage message)
    {
        _ = NakamaManager.Instance.Socket.SendMatchStateAsync(match.Id, MoveOpCode, JsonUtility.ToJson(message));
    }

    public void SendCustomData(MatchData data)
    {
        _ = NakamaManager.Instance.Socket.SendMatchStateAsync(match.Id, CustomDataOpCode, JsonUtility.ToJson(data));
    }
}

[Serializable]
public class PlayerData
{
    public int active_DiceId;
    public int active_RingId;
    public int active_MiddleId;
}

public class SkinsSO : ScriptableObject
{
    public Sprite[] rings;
    public Sprite[] middles;

    public Sprite GetRing(int index)
    {
        return rings[index];
    }

    /// <summary>
    /// -1, a robot's middle, gives none.
    /// </summary>
    public Sprite GetMiddle(int index)
    {
        return index < 0 ? null : middles[index];
    }
}
