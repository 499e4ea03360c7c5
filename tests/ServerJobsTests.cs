/*
 * Runs the game's online features against NakamaServer instances on free loopback ports. Each
 * instance answers RPCs from a temporary folder of JSON files, which a test may rewrite between
 * requests. Login goes through the menu and waits on Host.Run. The tests read the Screen() text,
 * PlayerPrefs and MultiplayerManager state. The match test adds a second player through the Nakama
 * client library so that the matchmaker pairs it with the game.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Nakama;
using Nakama.Helpers;
using RTLTMPro;
using UnityEngine;
using Xunit;
using static Host;

public class ServerJobsTests : IDisposable
{
    readonly List<WebApplication> servers = new List<WebApplication>();
    /// <summary>
    /// The get_player_data file supplies the active_DiceId of 2 that the login test expects; other
    /// tests add files to the same folder.
    /// </summary>
    readonly string folder = Folder(("get_player_data", "{\"active_DiceId\": 2, \"active_RingId\": 1, \"active_MiddleId\": 1}"));

    static string Folder(params (string rpc, string json)[] files)
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        foreach (var (rpc, json) in files) File.WriteAllText(Path.Combine(folder, rpc + ".json"), json);
        return folder;
    }

    string Serve(string folder)
    {
        var app = NakamaServer.Start("http://127.0.0.1:0", folder);
        servers.Add(app);
        // Port 0 lets the OS choose the port, so the bound address is read back from Urls as
        // host:port for Host.Start.
        return new Uri(app.Urls.First()).Authority;
    }

    /// <summary>
    /// The token is already cancelled, so StopAsync does not wait for a graceful shutdown.
    /// </summary>
    public void Dispose() => servers.ForEach(s => s.StopAsync(new CancellationToken(true)).Wait());

    static bool Login(string id)
    {
        Host.menu.popUpFirstButton.onClick.Invoke();
        Host.menu.loginField.text = id;
        Host.menu.connect.Connect();
        // Waits up to 10 for the main menu or an error text and returns whether either appeared.
        return Host.Run(10, () => MultiplayerManager.Instance.state == MultiplayerManager.State.MainMenu || Screen().Contains("خطا"));
    }

    static string Row(int rank) => $"{{\"userId\": \"u{rank}\", \"displayName\": \"player{rank}\", \"rank\": {rank}, \"score\": {100 - rank}, \"pieceRingSkin\": 1, \"pieceMiddleSkin\": -1}}";

    static string[] Medals() => UnityEngine.Object.FindObjectsOfType<RTLTextMeshPro>().Where(t => t.name.StartsWith("medal")).Select(t => t.text).ToArray();

    [Fact]
    public void ALoginSavesTheIdAndLoadsThePlayerDataAndClearForgetsIt()
    {
        Host.Start(Serve(folder));
        Login("");
        Assert.Contains("Custom ID is required.", Screen());
        Assert.Equal(MultiplayerManager.State.MainMenuOfline, MultiplayerManager.Instance.state);
        Login("player-1");
        Assert.Equal(MultiplayerManager.State.MainMenu, MultiplayerManager.Instance.state);
        Assert.Equal("player-1", PlayerPrefs.GetString(NakamaManager.CustomIdKey));
        Assert.Equal(2, MultiplayerManager.Instance.playerData.active_DiceId);
        Host.menu.connect.ClearPlayerPrefs();
        Assert.False(PlayerPrefs.HasKey(NakamaManager.CustomIdKey));
    }

    [Fact]
    public void TheChosenConnectionDecidesWhichServerTheLoginReaches()
    {
        var second = Serve(Folder(("get_player_data", "{\"active_DiceId\": 5}")));
        Host.Start(Serve(folder), second);
        Host.menu.serverChoice.ApplyNewConnection(1);
        Assert.Contains(second, Screen());
        Assert.True(Login("player-1"));
        Assert.Equal(5, MultiplayerManager.Instance.playerData.active_DiceId);
    }

    [Fact]
    public void TheWeeklyBoardShowsRanksMedalsSelfRankAndTimeAndAFailureShowsInThePopup()
    {
        // An endTime of 90061 is 86400 + 3600 + 60 + 1 seconds, shown as one day, one hour and one
        // minute. Five user rows plus the owner row give six LeaderboardItem objects, and ranks 5
        // and 11 share the fourth medal.
        File.WriteAllText(Path.Combine(folder, "get_weekly_records.json"),
            $"{{\"endTime\": 90061, \"userBucketRecords\": [{Row(1)}, {Row(2)}, {Row(3)}, {Row(5)}, {Row(11)}], \"ownerBucketRecords\": [{Row(5)}]}}");
        Host.Start(Serve(folder));
        Login("player-1");
        var board = Host.menu.leaderboard.gameObject;
        board.SetActive(true);
        Assert.True(Host.Run(10, () => Screen().Contains("1 روز و1 ساعت و1 دقیقه")));
        var rows = UnityEngine.Object.FindObjectsOfType<LeaderboardItem>();
        Assert.Equal(6, rows.Length);
        Assert.Equal(new[] { "مدال 1", "مدال 2", "مدال 3", "مدال 4", "مدال 4" }, Medals());

        File.WriteAllText(Path.Combine(folder, "get_weekly_records.json"), $"{{\"endTime\": 120, \"userBucketRecords\": [{Row(4)}], \"ownerBucketRecords\": []}}");
        board.SetActive(false);
        // Turning the board off and on makes it ask again; the single new row reuses the first
        // item object, as the equality with rows[0] shows.
        board.SetActive(true);
        Assert.True(Host.Run(10, () => Screen().Contains("2 دقیقه")));
        Assert.Equal(new[] { rows[0] }, UnityEngine.Object.FindObjectsOfType<LeaderboardItem>());
        Assert.Equal(new[] { "مدال 4" }, Medals());

        Host.menu.globalTab.onClick.Invoke();
        // The global tab asks for an RPC that has no file in the folder, so the server's not-found
        // message reaches the popup.
        Assert.True(Host.Run(10, () => Screen().Contains("RPC function not found")));
    }

    [Fact]
    public void NewsShowsEachItemWithItsPersianDateAndGrowsToItsText()
    {
        File.WriteAllText(Path.Combine(folder, "get_news.json"), "[{\"title\": \"خبر\", \"text\": \"خط یک\\nخط دو\", \"date\": 1767225600000}]");
        Host.Start(Serve(folder));
        Login("player-1");
        Host.menu.news.gameObject.SetActive(true);
        Assert.True(Host.Run(10, () => UnityEngine.Object.FindObjectsOfType<Massage>().Length == 1));
        // The millisecond timestamp is shown in the Persian calendar, and the two-line text sets
        // the item's height.
        Assert.Contains("massageText: خط یک\nخط دو\ndate: 1404/10/11\ntitle: خبر", Screen());
        Assert.Equal(136, UnityEngine.Object.FindObjectOfType<Massage>().GetComponent<RectTransform>().sizeDelta.y);
    }

    [Fact]
    public void AnOnlineMatchMeetsThroughTheMatchmakerAndCarriesMovesAndCustomData()
    {
        var address = Serve(folder);
        Host.Start(address);
        Host.menu.door.Set("transationTime", 0f);
        Login("player-1");
        var other = new Client("http", address.Split(':')[0], int.Parse(address.Split(':')[1]), NakamaServer.ServerKey);
        var socket = Socket.From(other);
        var states = new ConcurrentQueue<MatchData>();
        IMatchmakerMatched matched = null;
        socket.ReceivedMatchmakerMatched += m => matched = m;
        socket.ReceivedMatchState += s => states.Enqueue(JsonUtility.FromJson<MatchData>(Encoding.UTF8.GetString(s.State)));
        Task.Run(async () => await socket.ConnectAsync(await other.AuthenticateCustomAsync("player-2"))).Wait();

        UnityEngine.Random.InitState(1);
        // The server runs in this process, so this seed fixes its first roll for the match: the
        // same 2, 1 and 3 that seed 1 gives offline.
        Task.Run(() => socket.AddMatchmakerAsync("*", 2, 2)).Wait();
        MultiplayerManager.Instance.FindMatch(MultiplayerManager.MatchType.twoPlayer);
        Assert.True(SpinWait.SpinUntil(() => matched != null, 10000));
        // Seats follow join order, and the game's user is asserted in seat 1, so player-2 holds
        // seat 0 and sends seat 0's moves below.
        var match = Task.Run(() => socket.JoinMatchAsync(matched)).Result;
        Assert.True(Host.Run(10, () => LudoClient.instance != null && LudoClient.instance.data != null));

        var client = LudoClient.instance;
        Assert.Equal(NakamaManager.Instance.Session.UserId, client.data.match_players[1].player_id);
        Assert.Equal(new[] { 2, 1, 3 }, client.data.dice);
        for (int i = 0; i < 3; i++)
        {
            // Each Wait finishes the send before i changes, so the captured loop variable still
            // names the intended die.
            Task.Run(() => socket.SendMatchStateAsync(match.Id, MultiplayerManager.MoveOpCode, JsonUtility.ToJson(new MoveMessage { playerIndex = 0, diceIndex = i, selectedIndex = -1 }))).Wait();
        }
        Assert.True(Host.Run(10, () => client.data.turn == 1));

        // A JSON round trip copies the client's state, and seat 1's die selection is applied to
        // that copy. The five states are the start broadcast, seat 0's three moves and this one.
        var expected = new LudoServer { data = JsonUtility.FromJson<MatchData>(JsonUtility.ToJson(client.data)) };
        expected.Calcualte(new MoveMessage { playerIndex = 1, diceIndex = 0, selectedIndex = -1 });
        client.SelectDice(0);
        Assert.True(Host.Run(10, () => states.Count == 5));
        Assert.True(states.Last() == expected.data);

        Host.game.password.text = "PASSWORD_PLACEHOLDER";
        Host.game.customData.Click();
        UnityEngine.Object.FindObjectsOfType<CustomDataButton>().Single().Click();
        Assert.True(Host.Run(10, () => states.Last().match_players[0].pieces.SequenceEqual(new[] { 41, 42, 43, 40 })));
        // The server keeps each seat's player_id when custom data arrives, so seat 1 still holds
        // the game's user.
        Assert.Equal(client.data.match_players[1].player_id, states.Last().match_players[1].player_id);
    }
}
