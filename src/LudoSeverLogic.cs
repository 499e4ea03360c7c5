/*
 * Runs the rules of a four-seat Ludo match on a MatchData and reports every change as JSON through
 * onChangeMatchData. Offline, StartGame builds a fresh match and each MoveMessage is resolved
 * locally by Calcualte; online, the start data comes from the multiplayer manager, this client's
 * own moves are sent to the server and also resolved locally, and server updates arrive through
 * ReciveMatchDataFromServer. Positions are ints: 0 is the yard, 1 to 40 the shared loop, and 41 to
 * 56 the home stretches, one block of four per seat.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GameAnalyticsSDK;
using System.Linq;
[Serializable]
public class LudoServer
{
    /// <summary>
    /// Seat entries are RoadLength squares apart: seat s leaves the yard onto square s*10+1, so
    /// seat 2 enters at 21.
    /// </summary>
    public const int RoadLength = 10;
    internal const int turnTimeNormalSecJustInLocal = 20;
    public MatchData data = new MatchData();
    public List<MatchData> logs = new List<MatchData>();
    /// <summary>
    /// Must be assigned before StartGame, which invokes it without a null check.
    /// </summary>
    public Action<string, bool> onChangeMatchData;
    bool onlineGame;

    /// <summary>
    /// Stays 0 in offline games, where every seat is driven through ApplyMessage.
    /// </summary>
    internal int myIndex = 0;
    float startTime;
    public void StartGame(bool onlineGame, MatchData.PlayerType[] playerType = null)
    {
        Debug.Log("start game called");
        this.onlineGame = onlineGame;
        if (!onlineGame)
        {
            data = new MatchData();
            // The loop runs from the last seat down, so turn ends on the lowest non-empty seat;
            // e.g. seats empty, robot, active, empty start on seat 1. Offline starts need
            // playerType, with no more than four entries.
            for (int i = playerType.Length - 1; i >= 0; i--)
            {
                data.match_players[i].type = playerType[i];
                // Robots get fixed skins and a fixed name; every other seat, empty ones included,
                // takes the local player's active skins.
                data.match_players[i].diceSkin = playerType[i] == MatchData.PlayerType.robot ? 1 : MultiplayerManager.Instance.playerData.active_DiceId;
                data.match_players[i].pieceSkin_ring = playerType[i] == MatchData.PlayerType.robot ? 1 : MultiplayerManager.Instance.playerData.active_RingId;
                data.match_players[i].pieceSkin_middle = playerType[i] == MatchData.PlayerType.robot ? -1 : MultiplayerManager.Instance.playerData.active_MiddleId;
                data.match_players[i].player_name = playerType[i] == MatchData.PlayerType.robot ? "ربات" : "بازیکن";
                if (playerType[i] != MatchData.PlayerType.empty_user)
                {
                    data.turn = i;
                }
            }

            // Dice for the first seat are rolled before the first change is reported.
            ApplyNewDices(data.turn);
            Debug.Log("ofline game started");
        }
        else
        {
            data = MultiplayerManager.Instance.GetInitMatchData();

            bool myIndexCalcualted = false;
            // This client's seat is the one whose player_id equals the logged-in player's id; if
            // none matches, myIndex keeps its previous value.
            for (int i = 0; i < 4; i++)
            {
                if (data.match_players[i].player_id == MultiplayerManager.Instance.GetPlayerID())
                {
                    myIndex = i;
                    myIndexCalcualted = true;
                    break;
                }
            }
            if (!myIndexCalcualted)
            {
                Debug.LogError("Our Id wasn't exist in this match data");
            }
            // From here server updates arrive through ReciveMatchDataFromServer until TurnOfServer
            // removes the handler.
            MultiplayerManager.Instance.OnMatchDataRecive += ReciveMatchDataFromServer;
            Debug.Log("Online game started");

            // Only online starts send the start analytics event.
            StartGameEvent();
        }
        onChangeMatchData.Invoke(JsonUtility.ToJson(data), false);
    }
    public void ApplyMessage(string message)
    {
        var messageStruct = JsonUtility.FromJson<MoveMessage>(message);
        // Online, messages for other seats are ignored; only this client's own moves are sent and
        // resolved here.
        if (onlineGame && messageStruct.playerIndex != myIndex)
        {
            return;
        }

        if (onlineGame)
        {
            // The move is sent before it is resolved locally, so the server receives the message
            // itself rather than the result.
            MultiplayerManager.Instance.SendMoveMessage(messageStruct);
        }
        Calcualte(messageStruct);
        onChangeMatchData.Invoke(JsonUtility.ToJson(data), false);
    }

    public void ApplyCustomData(string dataJson)
    {
        // The new match keeps the current player ids seat by seat, so the myIndex lookup and seat
        // ownership stay valid.
        MatchData newData = JsonUtility.FromJson<MatchData>(dataJson);
        for (int i = 0; i < 4; i++)
        {
            newData.match_players[i].player_id = data.match_players[i].player_id;
        }
        data = newData;
        // No change is reported here; CustomServerApplyer passes the same JSON to the client right
        // after this call.
        if (MatchMaker.config.onlineGame)
        {
            MultiplayerManager.Instance.SendCustomData(data);
        }
    }

    /// <summary>
    /// Incoming data is adopted when its turn, or the local turn, belongs to another seat, and
    /// listeners then get it with the flag false. When both show this client's turn, the local copy
    /// is kept and the server data is passed on with the flag false if a winner is set and true
    /// otherwise.
    /// </summary>
    public void ReciveMatchDataFromServer(MatchData data)
    {
        if (data.turn != myIndex)
        {
            // my turn start sooner but now its his turn -> do the calculation in server to keep consistency
            this.data = data;
            onChangeMatchData.Invoke(JsonUtility.ToJson(data), false);
            return;
        }
        //my position in oponents game (problem)
        if (this.data.turn != myIndex)
        {
            this.data = data;
            onChangeMatchData.Invoke(JsonUtility.ToJson(data), false);
            return;
        }
        if (data.winnerIndex >= 0)
        {
            // someone won (do the calcuation in server to show match improtant data like state and turn index.)
            onChangeMatchData.Invoke(JsonUtility.ToJson(data), false);
            return;
        }
        onChangeMatchData.Invoke(JsonUtility.ToJson(data), true);
    }
    /// <summary>
    /// Resolves one MoveMessage against data in place and returns it. A message with selectedIndex
    /// below zero only picks a die: the state becomes selecting if any piece can use it; if none
    /// can, the turn passes only when the die is not a 6 and is the last one in the list, and
    /// otherwise nothing changes. A message with a piece index moves that piece if allowed and then
    /// uses up the die.
    /// </summary>
    public MatchData Calcualte(MoveMessage message)
    {

        void NextTurn()
        {
            // At most four steps, skipping empty and offline seats; if every other seat is
            // skipped, the fourth step lands back on the current seat.
            for (int i = 0; i < 4; i++)
            {
                data.turn += 1;
                if (data.turn > 3)
                {
                    data.turn = 0;
                }

                if (data.match_players[data.turn].type != MatchData.PlayerType.empty_user && data.match_players[data.turn].type != MatchData.PlayerType.offline)
                {
                    break;
                }
            }


            // The next seat starts with no die picked, freshly rolled dice and the state back to
            // rolling.
            data.diceIndex = -1;

            ApplyNewDices(data.turn);

            data.match_state = MatchData.MatchState.rolling;
        }
        if (message.playerIndex != data.turn)
        {
            // Calculated data already
            return data;
        }
        // diceIndex must index data.dice; it is stored so the client can see which die was picked.
        var dice = data.dice[message.diceIndex];
        data.diceIndex = message.diceIndex;
        if (message.selectedIndex < 0)
        {
            if (AbleToMove(dice, data.turn))
            {
                data.match_state = MatchData.MatchState.selecting;
            }
            else if (dice != 6 && data.diceIndex == data.dice.Count - 1)
            {
                NextTurn();
            }
        }
        else
        {
            // The seat's start offset, seat * RoadLength, is what NextPos takes as home.
            int playerStartIndex = message.playerIndex * RoadLength;
            int currentPos = data.match_players[message.playerIndex].pieces[message.selectedIndex];

            int next_pos = NextPos(currentPos, dice, playerStartIndex);

            Debug.Log("next pos : " + next_pos);


            if (AbleToMove(dice, message.playerIndex, message.selectedIndex))
            {
                Debug.Log("areAbleToMove");
                // Whoever stands on the target square is sent back to the yard; AbleToMove has
                // already ruled out the mover's own pieces and a rival standing on its entry
                // square.
                OccupiedWith(next_pos, out int occuppierIndex, out int occupiedPieceIndex);

                if (occuppierIndex >= 0)
                {
                    data.match_players[occuppierIndex].pieces[occupiedPieceIndex] = 0; // semetBack
                }
                data.match_players[message.playerIndex].pieces[message.selectedIndex] = next_pos;

                // A 6 keeps the turn but does not roll new dice: the used 6 leaves the list and the
                // remaining dice stay. With no dice left, the turn passes.
                data.dice.RemoveAt(message.diceIndex);
                if (dice != 6 || data.dice.Count == 0)
                {
                    NextTurn();
                }
                else
                {
                    data.diceIndex = -1;
                    data.match_state = MatchData.MatchState.rolling;
                }
            }


        }
        // The win check runs after every message from the current seat, even when nothing moved.
        data.winnerIndex = CheckWin();
        return data;
    }

    void ApplyNewDices(int playerIndex)
    {
        // A seat with all four pieces in the yard gets three dice, otherwise one; a roll that ends
        // on a 6 grows longer in RollDice.
        int defaultDiceListCount = 1;
        bool initDice = true;// all Players in their first home
        for (int i = 0; i < 4; i++)
        {
            if (data.match_players[playerIndex].pieces[i] != 0)
            {
                initDice = false;
            }
        }
        if (initDice)
        {
            defaultDiceListCount = 3;
        }

        data.dice.Clear();
        data.dice.AddRange(RollDice(defaultDiceListCount));
    }
    /// <summary>
    /// Rolls n dice, and only the last one can start a chain: while it shows 6, up to RoadLength
    /// more dice are added, stopping at the first non-6. E.g. n = 1 rolling 6, 6, 2 gives [6, 6,
    /// 2]; the list holds at most n + 10 values.
    /// </summary>
    public List<int> RollDice(int defaultDiceListLength)
    {
        var returnVal = new List<int>();
        for (int i = 0; i < defaultDiceListLength; i++)
        {
            var dice = UnityEngine.Random.Range(1, 7);
            returnVal.Add(dice);

            if (i + 1 >= defaultDiceListLength && dice == 6)
            {
                //roll again while the last dice is 6
                for (int j = 0; j < RoadLength; j++)
                {
                    dice = UnityEngine.Random.Range(1, 7);
                    returnVal.Add(dice);
                    if (dice != 6)
                    {
                        break;
                    }
                }
            }


        }


        return returnVal;

    }

    /// <summary>
    /// Returns the square a piece at currentPos reaches with dice, or currentPos itself when the
    /// move is not possible. home is the seat's start offset, used for the distance to the stretch
    /// entry; the stretch block itself is chosen from data.turn.
    /// </summary>
    public int NextPos(int currentPos, int dice, int home)
    {
        //in home (add)
        if (currentPos == 0)
        {
            // From the yard only a 6 brings the piece out, onto the square after home.
            if (dice == 6)
            {
                return home + 1;
            }
            return currentPos;
        }

        //in road (add)
        int turnPosi;
        int distanceToFinish;
        if (currentPos < 41)
        {
            // turnPosi is the 0-based loop index and distanceToFinish the squares left before the
            // stretch; e.g. home 10 and currentPos 5 give turnPosi 4 and distance 5, while home 0
            // gives 40 - turnPosi - 1 from any square.
            turnPosi = currentPos - 1;

            distanceToFinish = 0;
            if (turnPosi >= home)
            {
                distanceToFinish += 40 - turnPosi;
                distanceToFinish += home - 1;
            }
            else
            {
                distanceToFinish += home - turnPosi - 1;
            }

            Debug.Log("distanceTo finish : " + distanceToFinish);

            if (distanceToFinish >= dice) // normal move
            {
                turnPosi += dice;

                // Wraps past the end of the loop; e.g. turnPosi 38 plus 4 gives 42, then 2,
                // returned as square 3.
                if (turnPosi >= 40)
                {
                    turnPosi -= 40;
                }

                return turnPosi + 1;
            }
            else // try to enter door
            {
                // Overshooting the entry by 1 to 4 lands in the stretch; e.g. distance 5 and dice
                // 6 leave 1, giving square 41 + turn*4. Overshooting by more keeps the piece where
                // it is.
                turnPosi = dice - distanceToFinish;
                if (turnPosi <= 4)
                {
                    turnPosi = 40 + (turnPosi + data.turn * 4);
                    return turnPosi;
                }
                return currentPos;
            }
        }


        //if in door
        int currentDoorIndex = currentPos - 41;
        //offset current door pos to fit in range of 0 to 3
        currentDoorIndex %= 4;
        // Inside the stretch the offset 0 to 3 advances by dice and must stay below 4; e.g. square
        // 42 on turn 0 is offset 1, dice 2 reach offset 3 and square 44, while dice 3 leave it on
        // 42.
        currentDoorIndex += dice;
        if (currentDoorIndex < 4)
        {
            return 40 + (currentDoorIndex + 1 + data.turn * 4);
        }

        return currentPos; // cannot move more than 4 (=> dont move)
    }

    /// <summary>
    /// Scans all 16 pieces; when several share the square, the last one found, by highest seat then
    /// piece, is reported, and -1, -1 means the square is free. Yard pieces all share 0, so this is
    /// only asked about squares a move reaches.
    /// </summary>
    public void OccupiedWith(int index, out int playerIndex, out int pieceIndex)
    {

        playerIndex = -1;
        pieceIndex = -1;

        for (int i = 0; i < 4; i++)
        {
            for (int j = 0; j < 4; j++)
            {
                if (data.match_players[i].pieces[j] == index)
                {
                    playerIndex = i;
                    pieceIndex = j;
                }
            }
        }
    }

    /// <summary>
    /// A seat wins once all four of its pieces are above 40, inside its stretch; the lowest such
    /// seat is returned, or -1. Empty seats keep their pieces at 0 and never win.
    /// </summary>
    int CheckWin()
    {
        for (int i = 0; i < 4; i++)
        {
            bool won = true;
            for (int j = 0; j < 4; j++)
            {
                if (data.match_players[i].pieces[j] <= 40) // 40 no is the path
                {
                    won = false;
                }
            }

            if (won)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// True if at least one of the seat's four pieces can use the die; all four are checked.
    /// </summary>
    bool AbleToMove(int dice, int playerIndex)
    {
        bool result = false;
        for (int i = 0; i < 4; i++)
        {

            if (AbleToMove(dice, playerIndex, i))
            {
                result = true;
            }
        }
        return result;

    }

    /// <summary>
    /// A move is refused when the piece cannot advance, when the target holds one of the seat's own
    /// pieces, or when the target is a rival's entry square with that rival on it; landing on any
    /// other rival is allowed and captures it.
    /// </summary>
    public bool AbleToMove(int dice, int playerIndex, int pieceIndex)
    {
        int currentPos = data.match_players[playerIndex].pieces[pieceIndex];

        int next_pos = NextPos(currentPos, dice, playerIndex * RoadLength);
        if (next_pos != currentPos)
        {
            OccupiedWith(next_pos, out int occuppierIndex, out int occupiedPieceIndex);
            if (occuppierIndex == playerIndex)
            {
                return false;
            }
            if (occuppierIndex >= 0 && GetHomeIndexWithHomePos(next_pos) == occuppierIndex)
            {
                return false;
            }

            return true;
        }
        return false;
    }
    int GetHomeIndexWithHomePos(int pos)
    {
        // Entry squares are 1, 11, 21 and 31; e.g. 21 gives 2, while 22 or any stretch square
        // gives -1.
        pos -= 1;
        if (pos <= 30 && pos % RoadLength == 0)
        {
            return pos / RoadLength;
        }

        return -1;
    }

    public void TimesUp()
    {
        // should be Empty. only enter players can time out.
    }
    /// <summary>
    /// Sends the end analytics event and, online, removes the server data handler that StartGame
    /// added.
    /// </summary>
    public void TurnOfServer()
    {

        EndGame();
        if (onlineGame)
        {
            MultiplayerManager.Instance.OnMatchDataRecive -= ReciveMatchDataFromServer;
        }
    }

    #region Analytics
    /// <summary>
    /// Event names read Match:, the online match type or ofline, a colon, then robotCount and the
    /// number of robot seats; the start time is recorded.
    /// </summary>
    void StartGameEvent()
    {

        string eventName = "Match:" + (onlineGame ? MatchMaker.config.onlineMatchType.ToString() : "ofline") + ":";
        int robotCount = 0;
        for (int i = 0; i < 4; i++)
        {
            if (data.match_players[i].type == MatchData.PlayerType.robot)
            {
                robotCount++;
            }
        }
        eventName += "robotCount" + robotCount;
        GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, eventName);
        startTime = Time.time;
    }
    /// <summary>
    /// Builds the same event name; the match counts as complete only when winnerIndex equals
    /// myIndex, and the winner's seat index is sent as the value. In offline matches myIndex is 0.
    /// </summary>
    public void EndGame()
    {
        string eventName = "Match:" + (onlineGame ? MatchMaker.config.onlineMatchType.ToString() : "ofline") + ":";
        int robotCount = 0;
        for (int i = 0; i < 4; i++)
        {
            if (data.match_players[i].type == MatchData.PlayerType.robot)
            {
                robotCount++;
            }
        }
        eventName += "robotCount" + robotCount;
        var status = GAProgressionStatus.Fail;
        if (data.winnerIndex == myIndex)
        {
            status = GAProgressionStatus.Complete;
        }
        GameAnalytics.NewProgressionEvent(status, eventName, data.winnerIndex);

    }
    #endregion

}
/// <summary>
/// Full match state passed between server, client and network as JSON: four seats, the dice and the
/// index of the picked die, whose turn it is, the state and the winner. Equality is by value, so
/// two snapshots can be compared field by field.
/// </summary>
[Serializable]
public class MatchData
{
    public enum MatchState { rolling, selecting }
    public enum PlayerType { active, offline, robot, empty_user }
    [Serializable]
    public class Player
    {
        /// <summary>
        /// Each entry is a square in the scheme above; 0 is the yard.
        /// </summary>
        public int[] pieces = new int[4];
        public int pieceSkin_ring = 0, pieceSkin_middle = 0, diceSkin = 0;
        public string player_name;
        public string player_id = "";
        public PlayerType type = PlayerType.empty_user;
        public int health = 3; // in global ticket


        public bool Equals(Player other)
        {
            if (other is null)
            {
                return false;
            }
            if (!pieces.SequenceEqual(other.pieces))
            {
                return false;
            }
            if (pieceSkin_ring != other.pieceSkin_ring || pieceSkin_middle != other.pieceSkin_middle || diceSkin != other.diceSkin
                || player_name != other.player_name || player_id != other.player_id || type != other.type || health != other.health)
            {
                return false;
            }
            return true;
        }
    }
    /// <summary>
    /// Reference-equal operands, including both null, give true; exactly one null gives false;
    /// otherwise the fields are compared through Equals.
    /// </summary>
    public static bool operator ==(MatchData obj1, MatchData obj2)
    {
        if (ReferenceEquals(obj1, obj2))
        {
            return true;
        }
        if (obj1 is null || obj2 is null)
        {
            return false;
        }
        return obj1.Equals(obj2);
    }
    public static bool operator !=(MatchData obj1, MatchData obj2)
    {
        return !(obj1 == obj2);
    }
    public bool Equals(MatchData other)
    {
        // This goes through operator ==, which handles null without calling Equals again.
        if (other == null)
        {
            return false;
        }
        if (match_state != other.match_state)
        {
            return false;
        }
        // Seats are compared by position with Player.Equals.
        for (int i = 0; i < match_players.Length; i++)
        {
            if (!match_players[i].Equals(other.match_players[i]))
            {
                return false;
            }
        }

        if (diceIndex != other.diceIndex || turn != other.turn || turnCounter != other.turnCounter || winnerIndex != other.winnerIndex || turnTime != other.turnTime)
        {
            return false;
        }

        if (!dice.SequenceEqual(other.dice))
        {
            return false;
        }
        return true;
    }
    public Player[] match_players = new Player[] { new Player(), new Player(), new Player(), new Player() };
    /// <summary>
    /// -1 means no die has been picked yet for this roll.
    /// </summary>
    public int diceIndex = -1;
    public List<int> dice = new List<int>();
    public MatchState match_state;
    public int winnerIndex = -1; // initialized to -1 (no winner)
    public int turn = 0;
    public int turnCounter = 0;
    public long turnTime = 10;
}



[Serializable]
public class LobbyData
{
    public int presences_count;
    public List<RoomMembers> users; //Presences
}
public class RoomMembers
{
    public string name;
    public int pieceSkin_ring;
    public int pieceSkin_middle;
}
