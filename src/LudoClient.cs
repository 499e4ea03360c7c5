using System.Linq;
using UnityEngine;

public class LudoClient : MonoBehaviour
{
    public static LudoClient instance;
    public LudoServer server;
    /// <summary>
    /// The match state that the board draws.
    /// </summary>
    public MatchData data;
    public bool myTurn;
    private bool ended;

    void Start()
    {
        instance = this;
        server = new LudoServer();
        server.onChangeMatchData += ReciveData;
        server.StartGame(MatchMaker.config.onlineGame, MatchMaker.config.playerType);
    }

    public void ReciveData(string json, bool myTurn)
    {
        data = JsonUtility.FromJson<MatchData>(json);
        this.myTurn = myTurn;
        if (data.winnerIndex >= 0 && !ended)
        {
            ended = true;
            server.TurnOfServer();
        }
    }

    public void SelectDice(int index)
    {
        Send(index, -1);
    }

    public void SelectPiece(int index)
    {
        Send(data.diceIndex, index);
    }

    private void Send(int diceIndex, int selectedIndex)
    {
        var message = new MoveMessage
        {
            playerIndex = MatchMaker.config.onlineGame ? server.myIndex : data.turn,
            diceIndex = diceIndex,
            selectedIndex = selectedIndex
        };
        server.ApplyMessage(JsonUtility.ToJson(message));
    }

    /// <summary>
    /// In an offline game a robot seat plays its own turn: the next die, then its first piece that
    /// can move.
    /// </summary>
    void Update()
    {
        while (!MatchMaker.config.onlineGame && data.winnerIndex < 0 && data.match_players[data.turn].type == MatchData.PlayerType.robot)
        {
            if (data.match_state == MatchData.MatchState.selecting)
            {
                int dice = data.dice[data.diceIndex];
                SelectPiece(Enumerable.Range(0, 4).First(i => server.AbleToMove(dice, data.turn, i)));
            }
            else
            {
                SelectDice(data.diceIndex + 1);
            }
        }
    }
}
