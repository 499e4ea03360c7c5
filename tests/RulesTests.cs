/*
 * Checks LudoServer's rules directly, with no scene: NextPos, blocking and capture, dice rolls,
 * turn passing and winning. Match builds a server with the given seat types. Play sends one
 * MoveMessage through Calcualte. A selectedIndex of -1 picks a die, and a later call picks the
 * piece.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RulesTests
{
    static LudoServer Match(params MatchData.PlayerType[] types)
    {
        var server = new LudoServer();
        for (int i = 0; i < types.Length; i++) server.data.match_players[i].type = types[i];
        return server;
    }

    static MatchData Play(LudoServer server, int player, int dice, int piece) =>
        server.Calcualte(new MoveMessage { playerIndex = player, diceIndex = dice, selectedIndex = piece });

    [Fact]
    public void PiecesLeaveHomeOnASixWrapTheRingAndEnterTheirDoorLane()
    {
        var server = Match();
        // With 10 as the third argument, a piece at home (0) stays put on a 5, leaves to 11 on a
        // 6, and 38 plus 5 wraps to 3. With 0, 38 plus 4 enters the lane at 42, while 40 plus 5
        // and 43 plus 2 leave the piece where it is.
        Assert.Equal(0, server.NextPos(0, 5, 10));
        Assert.Equal(11, server.NextPos(0, 6, 10));
        Assert.Equal(3, server.NextPos(38, 5, 10));
        Assert.Equal(42, server.NextPos(38, 4, 0));
        Assert.Equal(40, server.NextPos(40, 5, 0));
        Assert.Equal(43, server.NextPos(43, 2, 0));
    }

    [Fact]
    public void ACaptureSendsTheRivalHomeAndOwnOrGuardedSquaresBlock()
    {
        var server = Match(MatchData.PlayerType.active, MatchData.PlayerType.active);
        server.data.match_players[0].pieces = new[] { 5, 9, 0, 0 };
        server.data.match_players[1].pieces = new[] { 8, 11, 0, 0 };
        // From 5, a 4 lands on seat 0's own piece at 9. From 9, a 2 lands on 11, the guarded
        // square. A 3 from 5 reaches 8 and sends seat 1's piece home.
        Assert.False(server.AbleToMove(4, 0, 0));
        Assert.False(server.AbleToMove(2, 0, 1));
        server.data.dice = new List<int> { 3 };
        Play(server, 0, 0, -1);
        var data = Play(server, 0, 0, 0);
        Assert.Equal(8, data.match_players[0].pieces[0]);
        Assert.Equal(0, data.match_players[1].pieces[0]);
    }

    [Fact]
    public void DiceAreThreeWhenAllPiecesAreHomeAndMoreFollowALastSix()
    {
        UnityEngine.Random.InitState(3);
        // Three rolls of 2, 5 and 6 end on a six, so a fourth roll follows.
        Assert.Equal(new[] { 2, 5, 6, 2 }, Match().RollDice(3));
        var server = Match(MatchData.PlayerType.active, MatchData.PlayerType.active);
        server.data.dice = new List<int> { 2 };
        server.data.match_players[1].pieces = new[] { 4, 0, 0, 0 };
        UnityEngine.Random.InitState(8);
        Assert.Equal(new[] { 6, 1 }, Play(server, 0, 0, -1).dice);
        server.data.dice = new List<int> { 2 };
        Assert.True(Play(server, 1, 0, 0).dice.Count >= 3);
    }

    [Fact]
    public void TheTurnSkipsEmptyAndOfflineSeatsAndASixKeepsIt()
    {
        var server = Match(MatchData.PlayerType.active, MatchData.PlayerType.empty_user, MatchData.PlayerType.offline, MatchData.PlayerType.robot);
        server.data.dice = new List<int> { 3 };
        Assert.Equal(3, Play(server, 0, 0, -1).turn);
        server.data.match_players[3].pieces = new[] { 35, 0, 0, 0 };
        server.data.dice = new List<int> { 6, 2 };
        Play(server, 3, 0, -1);
        var data = Play(server, 3, 0, 0);
        Assert.Equal(3, data.turn);
        Assert.Equal(MatchData.MatchState.rolling, data.match_state);
        Assert.Equal(new[] { 2 }, data.dice);
    }

    [Fact]
    public void AllFourPiecesInTheDoorLaneWin()
    {
        var server = Match(MatchData.PlayerType.active, MatchData.PlayerType.active);
        server.data.match_players[0].pieces = new[] { 41, 42, 43, 40 };
        server.data.dice = new List<int> { 4 };
        Play(server, 0, 0, -1);
        Assert.Equal(-1, server.data.winnerIndex);
        Assert.Equal(0, Play(server, 0, 0, 3).winnerIndex);
    }
}
